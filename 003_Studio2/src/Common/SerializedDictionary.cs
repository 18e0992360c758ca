/*
 * A Dictionary with a Contains alias for ContainsKey.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class SerializedDictionary<TKey, TValue> : Dictionary<TKey, TValue>
{
    public bool Contains(TKey key) => ContainsKey(key);
}
