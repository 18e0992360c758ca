/*
 * Opens a calibration tutorial prompt once, after the first calibration while the show-video
 * preference is still set. The preference is cleared and saved before opening, so later
 * calibrations skip it. Clicking play opens the calibration guide article, records a tracking
 * event and closes the panel.
 */
using System.Diagnostics.CodeAnalysis;
using Assets.Studio2.Scripts.UI;
using Entities.Components;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Utilities;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.Calibration
{
    public class CalibrationVideoPanel : FloatingPanel
    {
        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.CALIBRATION_VIDEO_PANEL;

        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;

        [SuppressMessage("ReSharper", "ParameterHidesMember")]
        protected override void Awake()
        {
            base.Awake();
            // Subscribed in Awake so the calibration event is heard while the panel is closed.
            StudioUIManager.onNewtonCalibrated += StudioUIManager_onNewtonCalibrated;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            StudioUIManager.onNewtonCalibrated -= StudioUIManager_onNewtonCalibrated;
        }

        private void StudioUIManager_onNewtonCalibrated(object sender, NewtonComponent e)
        {
            if (!StudioRuntimeUnity.playerPrefs.showCalibrationTutorialVideo.Value)
            {
                return;
            }

            // Saved at once so the prompt stays suppressed after a restart, even if it is never
            // clicked.
            StudioRuntimeUnity.playerPrefs.showCalibrationTutorialVideo.Value = false;
            StudioRuntimeUnity.playerPrefs.Save();

            OpenFloatingPanel();
        }

        public void OnVideoPlayClicked()
        {
            UiUtilities.OpenArticle(HelpArticles.CALIBRATION_GUIDE);
            _mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.CALIBRATION_TUTORIAL_VIDEO_OPENED);
            CloseFloatingPanel();
        }
    }
}
