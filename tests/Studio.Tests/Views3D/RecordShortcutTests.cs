/*
 * Checks the record shortcut on a scene whose actor is paired to a suit. BeforeSceneOpens adds the
 * calibration recommendation panel and a recording panel whose calibration hook opens it. One test
 * expects the key to first recommend calibrating, then record, then stop with one clip kept. The
 * other expects the key to do nothing while calibration mode is on.
 */
using System.Linq;
using System.Threading.Tasks;
using Studio2.Scripts.Views.RecordingPanelView;
using UnityEngine.InputSystem;
using Xunit;

namespace Studio.Tests.Views3D
{
    /// <summary>The record-clip key (Ctrl+R on Windows, Cmd+R elsewhere) over the recording panel of an open scene with an actor paired to a suit.</summary>
    public class RecordShortcutTests : SuitSceneTestBase
    {
        /// <summary>
        /// The modifier key is chosen once, from the operating system the tests run on.
        /// </summary>
        static readonly Key Mod = System.OperatingSystem.IsWindows() ? Key.LeftCtrl : Key.LeftMeta;
        CalibrationRecommendationPanel recommendation;

        protected override void BeforeSceneOpens()
        {
            base.BeforeSceneOpens();
            recommendation = View.Create<CalibrationRecommendationPanel>();
            View.Create<RecordingPanel>(p => Scene.Get<Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels.FloatingPanelHookOnRequest>(p, "calibrationPanelHook").identity
                = Jalvorix.Smartsuit.Studio.FloatingPanelIdentity.RECORDING_VIEW_CALIBRATION_RECOMMENDATION);
        }

        [Fact]
        public async Task The_record_key_recommends_calibrating_then_records_a_take_and_stops_it()
        {
            await SuitActor();
            // A countdown of 0 lets recording start without a delay before Until checks for it.
            StudioRuntimeUnity.playerPrefs.studioSettingsOptions.recordingCountdown.Value = 0;
            Press(Mod, Key.R);
            // The first press shows the recommendation instead of recording.
            Assert.True(recommendation.IsVisible);
            Press(Mod, Key.R); // record anyway
            await Until(() => Presenter.IsRecording);
            Press(Mod, Key.R);
            // Stopping finishes asynchronously, so the test waits for both recording to end and a
            // clip to exist before counting the clips.
            await Until(() => !Presenter.IsRecording && Presenter.ClipHandler.GetAllSceneItems().Any());
            Assert.Single(Presenter.ClipHandler.GetAllSceneItems());
        }

        [Fact]
        public async Task The_record_key_does_nothing_while_calibrating()
        {
            await SuitActor();
            StudioUIManager.uiContextManager.SetIsInCalibrationMode(true);
            // The finally block turns calibration mode off even if Press throws, so later steps
            // and tests see it off.
            try { Press(Mod, Key.R); } finally { StudioUIManager.uiContextManager.SetIsInCalibrationMode(false); }
            Assert.False(recommendation.IsVisible);
            Assert.False(Presenter.IsRecording);
        }
    }
}
