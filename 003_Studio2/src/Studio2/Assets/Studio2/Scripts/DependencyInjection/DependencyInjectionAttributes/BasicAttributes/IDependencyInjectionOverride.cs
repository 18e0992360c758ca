/*
 * Implementers report per key whether they supply a value, and return that value for the key.
 */
namespace Studio2.Scripts.DependencyInjection
{
    public interface IDependencyInjectionOverride
    {
        object GetDependencyInjectionValue(object key);
        bool OverridesDependencyInjectionForKey(object key);
    }
}
