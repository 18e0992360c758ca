/*
 * A floating panel that only reports its identity as the live-stream add-plugin popup.
 */
using Jalvorix.Smartsuit.Studio;

namespace Assets.Studio2.Scripts.Views.UI.LiveStreamingView.UI
{
    public class LiveStreamingAddPluginPopupPanel : FloatingPanel
    {
        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.LIVE_STREAM_ADD_PLUGIN_POPUP;
    }
}
