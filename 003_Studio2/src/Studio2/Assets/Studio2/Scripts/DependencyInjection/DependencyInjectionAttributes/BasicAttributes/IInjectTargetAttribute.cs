using Jalvorix.Core.AttributesAndCustomDrawers.Scripts.AttributesAndDrawers.Core;
using Studio2.Scripts.DependencyInjection.InjectionManager;

namespace Studio2.Scripts.DependencyInjection
{
    public interface IInjectTargetAttribute
    {
        object KeyObject { get; }
    }
}
