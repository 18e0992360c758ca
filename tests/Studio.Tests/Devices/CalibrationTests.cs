/*
 * Drives calibration from the scene header: a keyboard shortcut, a header call or a command API
 * request starts a countdown on the overlay, and after it the suit or gloves paired to an actor
 * are calibrated and the overlay closes. BeforeSceneOpens creates the camera, the overlay with its
 * three list instancers, a rating panel, the handler, the video panel and the header before any
 * test runs. Each test pairs devices, sets the countdown setting and starts calibration. It then
 * polls with Until for the overlay to close and the runtime to stop calibrating, and checks the
 * suit's ring LED, the actor's calibration flags and whether the presenter still recommends
 * calibrating. Recording and calibration modes are switched on inside try/finally, so they are
 * reset even when an assertion fails.
 */
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI;
using Assets.Studio2.Scripts.Views.SceneView.UI.Calibration;
using Entities.Components;
using Entities.Components.LiveInput;
using GarmeDor.models.assets;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Models;
using Studio2.Scripts.Utilities;
using Studio2.Scripts.Views.SceneView.UI.SceneHeader;
using Stubs.DeviceService;
using Xunit;
using EntityTypes.CommandApiTypes;
using StudioRuntimes.Managers;

namespace Studio.Tests.Devices
{
    /// <summary>The scene header's bar for the selected actor, and calibration from it through the calibration handler and its overlay, on an actor paired to a suit (or to gloves on a Coil Pro).</summary>
    public class CalibrationTests : DevicesTestBase
    {
        /// <summary>
        /// These views are assigned in BeforeSceneOpens and read by the tests; xUnit builds a new
        /// class instance for each test, so each test gets its own set.
        /// </summary>
        CalibrationHandler handler;
        CalibrationOverlayPanel overlay;
        CalibrationVideoPanel video;
        SceneHeaderContextualMenuController header;

        protected override void BeforeSceneOpens()
        {
            base.BeforeSceneOpens();
            // The MainCamera tag makes this camera the one Unity's Camera.main returns.
            View.Create<UnityEngine.Camera>(c => c.tag = "MainCamera");
            // Local helper that builds an ObjectGenericInstancer whose prefabSource is the prefab
            // of component T; T must be a Component so its gameObject can be taken.
            ObjectGenericInstancer List<T>() where T : UnityEngine.Component => View.Create<ObjectGenericInstancer>(i => Scene.Set(i, "prefabSource", Prefab<T>().gameObject));
            // The overlay's three list instancers are set as it is created, each with the prefab
            // of the entry type its list shows.
            overlay = View.Create<CalibrationOverlayPanel>(p =>
            {
                Scene.Set(p, "_actorsInRangeInstancer", List<CoilCalibratingActorEntry>());
                Scene.Set(p, "_instructionStringsInstancer", List<CalibrationInstructionsEntry>());
                Scene.Set(p, "_actorNamesInstancer", List<CalibratedActorNameEntry>());
            });
            View.Create<Assets.Studio2.Scripts.Views.UserRatingView.UserRatingPanel>(p => Scene.Set(p, "questions", new Assets.Studio2.Scripts.Views.UserRatingView.UserRatingQuestion[0]));
            // The handler, the video panel and the header are kept in fields because the tests
            // call them and read their state.
            handler = View.Create<CalibrationHandler>();
            video = View.Create<CalibrationVideoPanel>();
            header = View.Create<SceneHeaderContextualMenuController>();
            // The Coil Pro visualizer prefabs are wired through the outliner tests' helper, which
            // the Coil Pro calibration test needs.
            SceneView.CoilProOutlinerTests.WireCoilPrefabs(() => View.Create<UnityEngine.MeshRenderer>());
        }

        [Fact]
        public async Task Calibrating_the_selected_actor_counts_down_calibrates_its_suit_and_offers_the_tutorial_video_once()
        {
            var (actor, suit) = await PairedSelectedActor();
            var newton = actor.GetComponentInChildren<NewtonComponent>();
            // A one-second countdown makes the overlay show "1" and lets calibration finish within
            // the polling.
            StudioRuntimeUnity.studioSettingsOptions.calibrationCountdown.Value = 1;
            Assert.Equal(newton.entity.name, header.SelectedEntityName);
            Assert.True(header.IsCalibrateButtonEnabled);
            string Keys(string action) => StudioRuntimeUnity.shortcutsManager.GetShortcutNiceString(action);
            // C calibrates the selected actor and L Shift + C runs calibrate-all.
            Assert.Equal(("C", "L Shift + C"), (Keys(header.CalibrateButtonTooltipKeyboardShortcut), Keys("calibrate-all")));
            // Before calibration, the presenter recommends calibrating the scene's actors.
            Assert.True(Presenter.SceneActorsRequireCalibration());

            // The overlay is checked right after the key press with no await, so pressing C opens
            // it and sets its texts at once.
            Press(UnityEngine.InputSystem.Key.C);
            Assert.True(overlay.IsVisible);
            Assert.Equal($"Calibrating {newton.entity.name}", overlay.SuperText);
            Assert.Equal("1", overlay.CountdownText);
            Assert.True(overlay.ShowCancelButton);

            // Waits until the tutorial video panel has appeared and the runtime has left
            // calibration.
            Assert.True(await Until(() => video.IsVisible && !Runtime.isCalibrating));
            Assert.False(overlay.IsVisible);
            // After calibration the suit's ring LED has a full green channel (255); the cancel
            // test instead compares the whole colour with the colour it had while only paired.
            Assert.Equal((byte)255, suit.RingLed.g);
            Assert.True(newton.isCalibrated && !newton.isInCalibrationState);
            Assert.False(Presenter.SceneActorsRequireCalibration()); // Record no longer recommends calibrating
            // The first calibration turns off the tutorial preference, so the video is not offered
            // again.
            Assert.False(StudioRuntimeUnity.playerPrefs.showCalibrationTutorialVideo.Value);
            // Browsed collects the links opened while the play handler runs: the calibration guide
            // is opened and the panel closes.
            Assert.Contains(HelpArticles.CALIBRATION_GUIDE.GetUrl(), Browsed(video.OnVideoPlayClicked));
            Assert.False(video.IsVisible);
        }

        [Fact]
        public async Task A_cancelled_countdown_leaves_the_suit_uncalibrated_and_calibration_is_refused_while_recording()
        {
            var (_, suit) = await PairedSelectedActor();
            // A three-second countdown leaves time to cancel before calibration begins.
            StudioRuntimeUnity.studioSettingsOptions.calibrationCountdown.Value = 3;
            // The LED colour while only paired, compared after the cancel to show the suit was not
            // calibrated.
            var paired = suit.RingLed;
            header.CalibrateSelectedActor();
            // Cancelling right after the start stops the operation within the countdown.
            handler.CancelCalibrationOperation();
            Assert.True(await Until(() => !overlay.IsVisible && !Runtime.isCalibrating));
            Assert.Equal(paired, suit.RingLed);
            Assert.True(Presenter.SceneActorsRequireCalibration());

            // The finally block switches recording back off, so later steps and tests are not
            // blocked by it.
            StudioUIManager.uiContextManager.SetIsRecording(true);
            try
            {
                Assert.False(header.IsCalibrateButtonEnabled);
                Assert.Equal("Calibration not allowed in the current state", header.CalibrateButtonTooltipText);
                // While recording, calling the header directly does not open the overlay either.
                header.CalibrateSelectedActor();
                Assert.False(overlay.IsVisible);
            }
            finally { StudioUIManager.uiContextManager.SetIsRecording(false); }
        }

        [Fact]
        public async Task The_header_follows_the_selected_actor_with_the_camera_until_toggled_off_but_not_while_calibrating()
        {
            await PairedSelectedActor();
            // The camera-follow control is shown once an actor is selected, and each toggle flips
            // it.
            Assert.True(header.IsCameraFollowVisible);
            header.ToggleCameraFollow();
            Assert.True(header.IsCameraFollowActive);
            header.ToggleCameraFollow();
            Assert.False(header.IsCameraFollowActive);

            // In calibration mode the toggle is ignored, so follow stays off after the mode ends.
            StudioUIManager.uiContextManager.SetIsInCalibrationMode(true);
            try { header.ToggleCameraFollow(); }
            finally { StudioUIManager.uiContextManager.SetIsInCalibrationMode(false); }
            Assert.False(header.IsCameraFollowActive);
        }

        [Fact]
        public async Task The_command_api_calibrates_every_actor_with_a_suit_after_its_countdown_and_leaves_an_actor_without_one()
        {
            var (_, firstSuit) = await PairedSelectedActor();
            // A second actor is paired to a second suit; Single picks the body capture input with
            // that suit's device ID and throws if there is none or more than one.
            var second = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            var secondSuit = Connect(SimulatedDeviceKind.Suit, "Suit 2", usb: false);
            Runtime.InputPairingManager.PairLiveInputWithActor(ActiveScene, second.GetComponentInChildren<NewtonComponent>(),
                System.Linq.Enumerable.Single(ActiveScene.world.GetComponents<Entities.Components.LiveInput.BodyCaptureComponent>(), c => c.DeviceID == secondSuit.DeviceId), true);
            // A third actor gets no device, to check that calibrate-all skips it.
            await ActiveScene.CreateDefaultAsset(RmpAssetType.Person); // no device
            UnityEngine.PlayerLoop.Tick();

            ((StudioScene)ActiveScene).RaiseCalibrateCommand(new CommandAPICalibrationInput { countdownDelay = 1 });
            // The command's countdownDelay of 1 becomes the countdown the overlay shows.
            Assert.True(await Until(() => overlay.IsVisible));
            Assert.Equal("1", overlay.CountdownText);
            Assert.Equal("Calibrating all Actors", overlay.SuperText);
            Assert.True(await Until(() => !overlay.IsVisible && !Runtime.isCalibrating));

            // Both suits report a calibrated LED after one command.
            Assert.Equal((255, 255), (firstSuit.RingLed.g, secondSuit.RingLed.g));
            Assert.False(Presenter.SceneActorsRequireCalibration());
            Assert.False(Jalvorix.Smartsuit.Studio.FloatingPanel.Get<Studio2.Scripts.UI.MessageBox.ErrorPopupPanel>(Jalvorix.Smartsuit.Studio.FloatingPanelIdentity.MESSAGE_BOX).IsVisible); // the bare actor is left out, not refused
        }

        [Fact]
        public async Task A_Coil_Pro_calibration_leaves_the_actor_with_both_gloves_on_the_live_coil_calibrated()
        {
            await Start(openScene: true);
            var newton = (await ActiveScene.CreateDefaultAsset(RmpAssetType.Person)).GetComponentInChildren<NewtonComponent>();
            // The coil is connected before the gloves are paired, and each glove's input is found
            // by its device ID.
            Connect(SimulatedDeviceKind.CoilPro, "Coil", usb: false);
            foreach (var glove in new[] { Connect(SimulatedDeviceKind.GloveLeft, "Left", usb: false), Connect(SimulatedDeviceKind.GloveRight, "Right", usb: false) })
                Runtime.InputPairingManager.PairLiveInputWithActor(ActiveScene, newton, ActiveScene.world.GetComponents<SmartglovesComponent>().Single(c => c.DeviceID == glove.DeviceId), true);
            Presenter.SelectSceneItem(newton.entity);
            StudioRuntimeUnity.studioSettingsOptions.calibrationCountdown.Value = 1;
            UnityEngine.PlayerLoop.Tick();
            // The out values are discarded; only whether Coil Pro calibration is allowed matters
            // here.
            Assert.True(newton.IsCoilProCalibrationAllowed(out _, out _) && Presenter.SceneActorsRequireCalibration());
            var left = newton.GetPairedSmartgloveLeft().device;
            // At 5 units along X, the left arm sensor is out of the coil's range.
            left.SetArmSensorPose(new System.Numerics.Vector3(5f, 0, 0), System.Numerics.Quaternion.Identity); // beyond the coil's range

            header.CalibrateSelectedActor();
            Assert.True(await Until(() => overlay.IsVisible));
            // Until the coil entry exists, FindObjectOfType returns null and ?. makes the
            // comparison false, so polling goes on; the result is checked only after the glove has
            // been moved back, so calibration can still finish.
            var toldToMoveCloser = await Until(() => UnityEngine.Object.FindObjectOfType<CoilCalibratingActorEntry>()?.CalibrationErrorCallout == "Move closer");
            // Moving the sensor to 1 unit puts it in range, and calibration completes.
            left.SetArmSensorPose(new System.Numerics.Vector3(1f, 0, 0), System.Numerics.Quaternion.Identity);
            Assert.True(await Until(() => !overlay.IsVisible && !Runtime.isCalibrating));
            Assert.True(toldToMoveCloser);
            Assert.True(newton.isCalibrated && !Presenter.SceneActorsRequireCalibration());
        }

        [Fact]
        public async Task Escape_during_the_countdown_of_calibrate_all_from_the_keyboard_cancels_the_calibration()
        {
            var (_, suit) = await PairedSelectedActor();
            var paired = suit.RingLed;
            StudioRuntimeUnity.studioSettingsOptions.calibrationCountdown.Value = 3;
            Presenter.ClearSceneItemSelection(); // no selected actor to calibrate: the keys calibrate all
            Press(UnityEngine.InputSystem.Key.LeftShift, UnityEngine.InputSystem.Key.C);
            Assert.True(await Until(() => overlay.IsVisible));
            // Escape within the three-second countdown cancels the calibrate-all run started by
            // the shortcut.
            Press(UnityEngine.InputSystem.Key.Escape);
            Assert.True(await Until(() => !overlay.IsVisible && !Runtime.isCalibrating));
            // The LED keeps its paired colour, so the suit was not calibrated.
            Assert.Equal(paired, suit.RingLed);
        }
    }
}
