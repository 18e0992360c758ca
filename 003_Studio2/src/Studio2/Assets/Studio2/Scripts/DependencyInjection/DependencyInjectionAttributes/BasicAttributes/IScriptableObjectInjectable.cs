/*
 * One interface that exposes an untyped Scriptable object through a read-only property.
 */
using Studio.Scripts.Jalvorix.UI.Panels;

namespace Studio2.Scripts.DependencyInjection
{
    public interface IScriptableObjectInitializer
    {
        object Scriptable { get; }
    }
}
