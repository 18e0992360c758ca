/*
 * Floating panel that records an analytics event when it opens. When its action is used, it
 * records a second event, asks the UI manager to calibrate all actors and closes itself.
 */
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;

namespace Studio2.Scripts.Views.RecordingPanelView
{
    public class CalibrationRecommendationPanel : FloatingPanelSerializedProperty
    {
        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.RECORDING_VIEW_CALIBRATION_RECOMMENDATION;

        /// <summary>
        /// Filled by the injection framework under this key. It is used without a null check when
        /// the panel opens and in CalibrateAllActors.
        /// </summary>
        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private IStudioMixPanelTrackingManager mixPanelTrackingManager;

        protected override void OnPanelOpen()
        {
            mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.CALIBRATION_RECOMMENDATION_SHOWN);
        }

        public void CalibrateAllActors()
        {
            // The use is tracked before the calibration request fires, and the panel closes last.
            mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.CALIBRATION_RECOMMENDATION_USED);
            StudioUIManager.FireOnRequestAllNewtonsCalibration();
            CloseFloatingPanel();
        }
    }
}
