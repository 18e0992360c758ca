/*
 * Value holder with a change event and a call to raise it.
 */
using System;

public interface IEventVariable<T>
{
    event EventHandler<T> onValueChanged;

    T Value { get; }

    void RaiseEvent();
}
