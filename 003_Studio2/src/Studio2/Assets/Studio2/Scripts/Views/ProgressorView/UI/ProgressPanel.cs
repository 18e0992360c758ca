/*
 * A floating panel whose added member returns the progress-panel identity.
 */
using Jalvorix.Smartsuit.Studio;

namespace Studio2.Scripts.Views.ProgressorView.UI
{
    public class ProgressPanel : FloatingPanel
    {
        public override FloatingPanelIdentity Identity { get; } = FloatingPanelIdentity.PROGRESS_PANEL;
    }
}
