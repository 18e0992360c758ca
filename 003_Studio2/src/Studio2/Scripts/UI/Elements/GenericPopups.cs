/*
 * Numbers the generic popups; NONE, at zero, is the default value.
 */
namespace Studio2.Scripts.UI.Elements
{
    public enum GenericPopups
    {
        NONE = 0,
        STUDIO_UPDATE_AVAILABLE = 1,
        SMARTGLOVES_SANE_INFO = 2,
    }
}
