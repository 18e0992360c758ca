using System;

public abstract class SerializedPropertyBase : InjectableMonoBehaviour, ISerializedProperty
{
    public event EventHandler onValueChanged;

    /// <summary>Tells the bound UI (on the main thread) that a value changed.</summary>
    public void RaiseOnValueChanged()
    {
        AsyncThread.RunOnMainThread(() => onValueChanged?.Invoke(this, EventArgs.Empty));
    }
}
