/*
 * An interface that exposes a readable and writable integer State.
 */
namespace Jalvorix.Smartsuit.Studio
{
    public interface IToggleState
    {
        int State { get; set; }
    }
}
