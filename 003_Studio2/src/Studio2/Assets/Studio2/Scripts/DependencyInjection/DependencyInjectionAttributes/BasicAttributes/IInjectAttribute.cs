using Jalvorix.Core.AttributesAndCustomDrawers.Scripts.AttributesAndDrawers.Core;

namespace Studio2.Scripts.DependencyInjection
{
    public interface IInjectAttribute
    {
        object KeyObject { get; }
    }
}
