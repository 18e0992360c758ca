
/*
 * One interface that exposes an untyped key object through a read-only property.
 */
namespace Studio2.Scripts.DependencyInjection
{
    public interface IInjectAttribute
    {
        object KeyObject { get; }
    }
}
