
/*
 * A read-only untyped KeyObject, the same member shape as IInjectAttribute.
 */
namespace Studio2.Scripts.DependencyInjection
{
    public interface IInjectTargetAttribute
    {
        object KeyObject { get; }
    }
}
