/*
 * Popup panel known as ADD_COMPONENT_POPUP_VIEW, which is the identity its entries use to close
 * it.
 */
using Jalvorix.Smartsuit.Studio;

namespace Studio2.Scripts.Views.AddComponentPopupView.UI
{
    public class AddComponentPopupPanel : FloatingPanel
    {
        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.ADD_COMPONENT_POPUP_VIEW;
    }
}
