/*
 * Checks the recording panel over a scene with an actor paired to a suit. The first test presses
 * record and gets the calibration recommendation, requests calibration and records anyway. It then
 * pushes the panel's timer past the recommended clip length and stops. Last, it re-selects the new
 * clip until the rating panel asks about it. The second test starts and stops recording through
 * the scene's Command API, once cancelling inside the countdown and once keeping a named take.
 * BeforeSceneOpens creates all three panels first, so they exist when the scene opens.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.RecordedClipRatingPanel;
using Entities.Components;
using Entities.Components.LiveInput;
using EntityTypes.CommandApiTypes;
using GarmeDor.models.assets;
using Studio.Tests.SceneView;
using Studio2.Scripts.Views.RecordingPanelView;
using Stubs.DeviceService;
using StudioRuntimes.Managers;
using Xunit;

namespace Studio.Tests.Views3D
{
    /// <summary>The recording panel of the Studio canvas over an open scene with an actor paired to a suit.</summary>
    public class RecordingPanelTests : SuitSceneTestBase
    {
        RecordingPanel panel;
        CalibrationRecommendationPanel recommendation;
        RecordedClipRatingPanel rating;

        protected override void BeforeSceneOpens()
        {
            base.BeforeSceneOpens();
            recommendation = View.Create<CalibrationRecommendationPanel>();
            rating = View.Create<RecordedClipRatingPanel>();
            // The creation callback sets the panel's calibrationPanelHook identity to the
            // recording view's calibration recommendation, which is the panel the first test
            // expects to see on record.
            panel = View.Create<RecordingPanel>(p => Scene.Get<Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels.FloatingPanelHookOnRequest>(p, "calibrationPanelHook").identity
                = Jalvorix.Smartsuit.Studio.FloatingPanelIdentity.RECORDING_VIEW_CALIBRATION_RECOMMENDATION);
        }

        [Fact]
        public async Task Record_first_recommends_calibrating_then_records_a_take_until_stopped_and_asks_for_a_rating_of_it()
        {
            await SuitActor();
            // A zero countdown lets ToggleRecord start recording without waiting; the second test
            // sets 1 to watch the countdown instead.
            StudioRuntimeUnity.playerPrefs.studioSettingsOptions.recordingCountdown.Value = 0;
            bool calibrationRequested = false;
            // The handler only flips a flag, so the assertion can tell whether CalibrateAllActors
            // raised the request.
            EventHandler request = (_, _) => calibrationRequested = true;
            StudioUIManager.onRequestAllNewtonsCalibration += request;
            panel.ToggleRecord();
            Assert.True(recommendation.IsVisible);
            recommendation.CalibrateAllActors();
            // Removed before asserting so the handler does not stay attached after this test.
            StudioUIManager.onRequestAllNewtonsCalibration -= request;
            Assert.True(calibrationRequested);

            panel.ToggleRecord(); // the recommendation again, then recording anyway
            panel.ToggleRecord();
            await Until(() => Presenter.IsRecording);
            Assert.False(recommendation.IsVisible);
            Assert.True(panel.ShowRecordStopButton);
            var timer = Scene.Get<Assets.Studio2.Scripts.UI.LocalTimer>(panel, "recordingTimer");
            // The timer's stopwatch feeds the panel's setter, so a tick of the player loop updates
            // the recording time the panel checks against the limit.
            timer.SetStopwatch(panel.SetRecordingTimer); // as the panel's binding does
            Assert.False(panel.HasExceededRecommendedClipLength);
            UnityEngine.PlayerLoop.FrameSeconds = 301; // five minutes and a second later
            // The finally restores the 1/60 s frame even if Tick throws, so later ticks advance at
            // the normal rate.
            try { UnityEngine.PlayerLoop.Tick(); } finally { UnityEngine.PlayerLoop.FrameSeconds = 1f / 60; }
            Assert.True(panel.HasExceededRecommendedClipLength);
            Assert.Equal("It is currently recommended to limit recordings to 5 minutes", panel.HasExceededRecommendedClipLengthInfoText);
            panel.ToggleRecord();
            await Until(() => Presenter.ActiveClip != null);
            Assert.False(Presenter.IsRecording);
            Assert.True(StudioUIManager.uiContextManager.IsInClipIsolationMode.Value);
            // After stopping, no dashboard progressors are left.
            Assert.Empty(Runtime.dashboardAPI.progressors);

            // With the odds in the comment, the seventh ask is certain: 40% plus six steps of 10%
            // reaches 100%. Each pass deselects and re-selects the single clip to give the panel
            // another chance.
            for (int i = 0; i < 7 && !rating.IsVisible; i++) // it asks by chance, 40% the first time, 10% more each time
            {
                Presenter.DeselectActiveClip();
                Presenter.SetActiveClip(Presenter.ClipHandler.GetAllSceneItems().Single());
            }
            Assert.True(rating.IsVisible);
            rating.RateRecordedClip(true);
            Assert.True(UnityEngine.PlayerLoop.RunUntil(() => !rating.IsVisible, 200)); // a thank-you for two seconds
        }

        [Fact]
        public async Task The_Command_API_records_a_named_take_after_the_countdown_and_a_stop_during_the_countdown_records_nothing()
        {
            await SuitActor();
            // A one-second countdown makes the panel show "1" before recording begins.
            StudioRuntimeUnity.playerPrefs.studioSettingsOptions.recordingCountdown.Value = 1;
            var scene = (StudioScene)ActiveScene;
            scene.RaiseStartRecordingCommand(new CommandAPIRecordingInput { filename = "Take 7" });
            await Until(() => panel.IsCountdownActive);
            Assert.Equal("1", panel.CountdownText);
            scene.RaiseStopRecordingCommand(new CommandAPIRecordingInput());
            Assert.False(panel.IsCountdownActive);
            // Waiting 1.2 s, longer than the countdown, means a start that had survived the stop
            // would have begun recording by now.
            await Task.Delay(1200);
            Assert.False(Presenter.IsRecording);

            scene.RaiseStartRecordingCommand(new CommandAPIRecordingInput { filename = "Take 7" });
            await Until(() => Presenter.IsRecording);
            // The countdown text is cleared once recording is under way.
            Assert.Null(panel.CountdownText);
            // backToLive leaves no active clip after stopping, which is checked at the end.
            scene.RaiseStopRecordingCommand(new CommandAPIRecordingInput { backToLive = true });
            await Until(() => !Presenter.IsRecording && Presenter.ClipHandler.GetAllSceneItems().Any());
            Assert.Equal("Take 7", Presenter.ClipHandler.GetAllSceneItems().Single().Name);
            Assert.Null(Presenter.ActiveClip); // back to live
        }
    }
}
