/*
 * A value that raises onValueChanged when set to something different, serialisable by Unity and
 * Json.NET.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class EventVariable<T> : IEventVariable<T>
{
    [SerializeField] private T _value;

    public event EventHandler<T> onValueChanged;

    public EventVariable() { }

    public EventVariable(T value)
    {
        _value = value;
    }

    [JsonProperty]
    public T Value
    {
        get => _value;
        set
        {
            // Uses the default comparer, so assigning an equal value raises no event.
            if (EqualityComparer<T>.Default.Equals(_value, value)) return;
            _value = value;
            RaiseEvent();
        }
    }

    public void RaiseEvent()
    {
        onValueChanged?.Invoke(this, _value);
    }

    /// <summary>
    /// A null variable converts to default(T) instead of throwing.
    /// </summary>
    public static implicit operator T(EventVariable<T> variable) => variable == null ? default : variable.Value;
}
