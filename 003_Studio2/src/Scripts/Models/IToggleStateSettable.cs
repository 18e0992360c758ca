/*
 * Lets a caller push a boolean on or off state into a toggle.
 */
namespace Studio2.Scripts.Models {
    public interface IToggleStateSettable {
        void SetToggleState(bool state);
    }
}
