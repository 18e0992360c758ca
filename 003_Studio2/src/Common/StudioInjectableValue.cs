using Studio2.Scripts.DependencyInjection;

/// <summary>
/// Field that is injectable upon read using a <see cref="StudioInjectionKey"/> as a key.
/// </summary>
/// <typeparam name="T">Type of the field.</typeparam>
public class StudioInjectableValue<T> : InjectableValue<T, StudioInjectionKey>
{
    /// <summary>
    /// Only fixes the key type; reads inject as in the base class.
    /// </summary>
    public StudioInjectableValue(StudioInjectionKey key) : base(key)
    {
    }
}
