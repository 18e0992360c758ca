/*
 * A Dictionary that Unity can serialize: OnBeforeSerialize flattens the entries into parallel key
 * and value lists, and OnAfterDeserialize rebuilds the dictionary from them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SerializedDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
{
    [SerializeField] private List<TKey> keys = new List<TKey>();
    [SerializeField] private List<TValue> values = new List<TValue>();

    public bool Contains(TKey key) => ContainsKey(key);

    public void OnBeforeSerialize()
    {
        keys.Clear();
        values.Clear();
        foreach (var pair in this)
        {
            keys.Add(pair.Key);
            values.Add(pair.Value);
        }
    }

    public void OnAfterDeserialize()
    {
        Clear();
        // Pairs past the shorter list are dropped; a repeated key keeps its last value instead of
        // throwing.
        for (var i = 0; i < Math.Min(keys.Count, values.Count); i++)
            this[keys[i]] = values[i];
    }
}
