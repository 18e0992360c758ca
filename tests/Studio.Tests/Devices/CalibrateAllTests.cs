using System.Threading.Tasks;
using Studio2.Scripts.Models;
using Assets.Studio2.Scripts.Views.SceneView.UI.Calibration;
using Entities.Components;
using EntityTypes.CommandApiTypes;
using GarmeDor.models.assets;
using Stubs.DeviceService;
using StudioRuntimes.Managers;
using Xunit;

namespace Studio.Tests.Devices
{
    /// <summary>Calibrating every actor of the scene at once, as the Command API's "calibrate" asks it of the calibration handler.</summary>
    public class CalibrateAllTests : DevicesTestBase
    {
        CalibrationOverlayPanel overlay;

        protected override void BeforeSceneOpens()
        {
            base.BeforeSceneOpens();
            View.Create<UnityEngine.Camera>(c => c.tag = "MainCamera");
            ObjectGenericInstancer List<T>() where T : UnityEngine.Component => View.Create<ObjectGenericInstancer>(i => Scene.Set(i, "prefabSource", Prefab<T>().gameObject));
            overlay = View.Create<CalibrationOverlayPanel>(p =>
            {
                Scene.Set(p, "_actorsInRangeInstancer", List<CoilCalibratingActorEntry>());
                Scene.Set(p, "_instructionStringsInstancer", List<CalibrationInstructionsEntry>());
                Scene.Set(p, "_actorNamesInstancer", List<CalibratedActorNameEntry>());
            });
            View.Create<Assets.Studio2.Scripts.Views.UserRatingView.UserRatingPanel>(p => Scene.Set(p, "questions", new Assets.Studio2.Scripts.Views.UserRatingView.UserRatingQuestion[0]));
            View.Create<CalibrationHandler>();
        }

        [Fact]
        public async Task The_command_api_calibrates_every_actor_with_a_suit_after_its_countdown_and_leaves_an_actor_without_one()
        {
            var (_, firstSuit) = await PairedSelectedActor();
            var second = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            var secondSuit = Connect(SimulatedDeviceKind.Suit, "Suit 2", usb: false);
            Runtime.InputPairingManager.PairLiveInputWithActor(ActiveScene, second.GetComponentInChildren<NewtonComponent>(),
                System.Linq.Enumerable.Single(ActiveScene.world.GetComponents<Entities.Components.LiveInput.BodyCaptureComponent>(), c => c.DeviceID == secondSuit.DeviceId), true);
            await ActiveScene.CreateDefaultAsset(RmpAssetType.Person); // no device
            UnityEngine.PlayerLoop.Tick();

            ((StudioScene)ActiveScene).RaiseCalibrateCommand(new CommandAPICalibrationInput { countdownDelay = 1 });
            Assert.True(await Until(() => overlay.IsVisible));
            Assert.Equal("1", overlay.CountdownText);
            Assert.Equal("Calibrating all Actors", overlay.SuperText);
            Assert.True(await Until(() => !overlay.IsVisible && !Runtime.isCalibrating));

            Assert.Equal((255, 255), (firstSuit.RingLed.g, secondSuit.RingLed.g));
            Assert.False(Jalvorix.Smartsuit.Studio.FloatingPanel.Get<Studio2.Scripts.UI.MessageBox.ErrorPopupPanel>(Jalvorix.Smartsuit.Studio.FloatingPanelIdentity.MESSAGE_BOX).IsVisible); // the bare actor is left out, not refused
        }

        [Fact]
        public async Task Escape_during_the_countdown_cancels_the_calibration()
        {
            var (_, suit) = await PairedSelectedActor();
            var paired = suit.RingLed;
            ((StudioScene)ActiveScene).RaiseCalibrateCommand(new CommandAPICalibrationInput { countdownDelay = 3 });
            Assert.True(await Until(() => overlay.IsVisible));
            Press(UnityEngine.InputSystem.Key.Escape);
            Assert.True(await Until(() => !overlay.IsVisible && !Runtime.isCalibrating));
            Assert.Equal(paired, suit.RingLed);
        }
    }
}
