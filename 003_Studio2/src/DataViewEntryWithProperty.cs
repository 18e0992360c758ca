using System;
using Jalvorix.Smartsuit.Studio;

public abstract class DataViewEntryWithProperty<T> : DataViewEntry<T>, ISerializedProperty where T : class
{
    public event EventHandler onValueChanged;

    /// <summary>Tells the bound UI (on the main thread) that a value changed.</summary>
    public void RaiseOnValueChanged()
    {
        // The event is read when the queued call runs, so only handlers subscribed by then are
        // called.
        AsyncThread.RunOnMainThread(() => onValueChanged?.Invoke(this, EventArgs.Empty));
    }
}
