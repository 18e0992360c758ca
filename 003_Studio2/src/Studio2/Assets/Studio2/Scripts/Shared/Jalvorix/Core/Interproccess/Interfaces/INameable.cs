/*
 * An interface for objects that expose a read-only Name string.
 */
namespace Jalvorix
{
    public interface INameable
    {
        string Name { get; }
    }
}
