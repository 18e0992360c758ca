/*
 * Boots the dashboard with the header, update manager, popups and scene presenter built as views,
 * then signs in to drive two flows. The first covers the first-run What's New and terms prompts,
 * then opening, switching and closing scenes in the header. The second covers the device-manager
 * button's connected state and the toasts a simulated suit raises as it connects and disconnects.
 * The registry folder is redirected for the test and restored in Dispose, which also clears the
 * static scene presenter instance.
 */
using System;
using System.IO;
using System.Linq;
using Entities.Persistence.Notifications;
using Stubs.DeviceService;
using Assets.Studio2.Scripts.Views.DeviceManagerView;
using Assets.Studio2.Scripts.Views.DeviceManagerView.Panels;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.UserRatingView;
using Studio2.Scripts.Utilities;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Studio.Tests.Dashboard
{
    public class HeaderTests : DashboardTestBase
    {
        /// <summary>
        /// Captured at construction so Dispose can put back the folder that the test replaces.
        /// </summary>
        readonly string registry = WindowsRegistry.Folder;
        /// <summary>
        /// Kept so Dispose clears the static instance only when it is the one this test created.
        /// </summary>
        Assets.Studio2.Scripts.Views.SceneView.ScenePresenter presenter;

        [Fact]
        public async Task Header_prompts_whats_new_and_the_terms_once_then_follows_the_open_scene_and_switches_canvases()
        {
            await Boot();
            // Registry writes made when the terms are accepted land in a folder under the test's
            // data path.
            WindowsRegistry.Folder = Path.Combine(DataPath, "registry");
            // The opened version is recorded before the update manager is created, so it is
            // already in place at the first sign-in.
            StudioRuntimeUnity.playerPrefs.StudioVersionChecks.SetOpenedVersion(new Version(99, 0, 0));
            View.Create<StudioUpdateManager>();
            var whatsNew = OnCanvas<Assets.Studio2.Scripts.Views.HelpAndSupportView.WhatsNewPanelV2>();
            var terms = OnCanvas<Assets.Studio2.Scripts.UI.Popups.AcceptTermsOfUsePopupPanel>();
            View.Create<Studio2.Scripts.UI.MessageBox.ErrorPopupPanel>();
            View.Create<Assets.Studio2.Scripts.UI.DragAndDrop.DragAndDropManager>();
            View.Create<Assets.Studio2.Scripts.Views.Entities3DView.EntityVisualizer>();
            presenter = View.Create<Assets.Studio2.Scripts.Views.SceneView.ScenePresenter>();
            View.Create<UserRatingPanel>();
            var header = View.Create<Studio2.Scripts.Views.HeaderView.HeaderPanel>();

            // Signing in again is what raises the first-run prompts, and both are expected to show
            // together.
            await SignInAgain();
            Assert.True(whatsNew.IsVisible && terms.IsVisible);
            terms.AcceptTermsOfUseRequest();
            // The license version is read back from the redirected registry under the current
            // user's key, and the test expects it to be 2.0.1.
            Assert.True(WindowsRegistry.TryReadString(WindowsRegistry.Hive.CurrentUser, @"Software\Jalvorix Electronics ApS\Jalvorix Studio", "LicenseVersion", out var accepted));
            Assert.Equal("2.0.1", accepted);
            whatsNew.CloseFloatingPanel();
            // A second sign-in, after the terms are accepted and What's New is closed, must raise
            // neither prompt.
            await SignInAgain();
            Assert.False(whatsNew.IsVisible || terms.IsVisible);

            var project = await Runtime.dashboardAPI.CreateProject(Runtime.teamAPI.selectedTeamId, "P");
            var ana = await Runtime.dashboardAPI.CreateScene(Runtime.teamAPI.selectedTeamId, project.project_id, "Ana");
            // The task from OpenScene is discarded; SceneOpened is what waits for the open to
            // finish.
            _ = StudioRuntimeUnity.OpenScene(ana, SceneOpenSources.PROJECTS_VIEW);
            await SceneOpened(ana);
            var scene = await Runtime.dashboardAPI.CreateScene(Runtime.teamAPI.selectedTeamId, project.project_id, "Walk");
            _ = StudioRuntimeUnity.OpenScene(scene, SceneOpenSources.PROJECTS_VIEW);
            await SceneOpened(scene);
            // With two scenes open, the header shows the later one, Walk.
            Assert.True(header.IsSceneLoaded && header.IsSceneCanvasShown);
            Assert.Equal("Walk", header.SecondaryName);

            // The dashboard shortcut uses Ctrl on Windows and the Command key elsewhere.
            Press(OperatingSystem.IsWindows() ? Key.LeftCtrl : Key.LeftMeta, Key.D);
            Assert.True(header.IsDashboardCanvasShown);
            header.GoToSceneCanvas();
            Assert.True(header.IsSceneCanvasShown);
            header.CloseActiveScene();
            // A tick lets the header take up the closed scene before it is read.
            PlayerLoop.Tick();
            Assert.Equal((true, "Ana"), (header.IsSceneLoaded, header.SecondaryName)); // the scene still open is shown
            // Closing Ana leaves no scene open, so the header falls back to the dashboard canvas.
            header.CloseActiveScene();
            PlayerLoop.Tick();
            Assert.False(header.IsSceneLoaded);
            Assert.True(header.IsDashboardCanvasShown);
        }

        [Fact]
        public async Task Device_button_turns_connected_with_a_toast_when_a_suit_joins_and_warns_when_it_leaves()
        {
            await Boot();
            // The device manager panel is given an empty panel map in place of its serialized one.
            OnCanvas<DeviceManagerFloatingPanel>(p => Scene.Set(p, "_panels", new SerializedDictionary<DevicePropertiesPanelView, DeviceManagerBasePanel>()));
            var button = View.Create<Assets.Studio2.Scripts.Views.HeaderView.HeaderDeviceManagerButton>();
            await SignInAgain();
            Assert.False(button.HasConnectedDevices);
            var toasts = NotificationSystem.notifications;
            // Only toasts added after this count belong to the test, both for the checks and for
            // the cleanup.
            int before = toasts.Count;

            // A fresh GUID in the id keeps each run's suit distinct; the suit connects over Wi-Fi.
            var suit = new SimulatedDevice(SimulatedDeviceKind.Suit, "suit-" + Guid.NewGuid().ToString("N"), "Suit", 0x01020300, 0x01020300) { OverWiFi = true };
            DeviceService.Instance.Connect(suit);
            // The connection and its toast arrive asynchronously, so the test polls until both are
            // present.
            await Until(() => button.HasConnectedDevices && toasts.Count > before);
            Assert.False(button.HasAnyDeviceError);
            // The first new toast, at index before, is a default toast with an Open button.
            Assert.Equal(NotificationType.Default, toasts[before].Type);
            Assert.Equal("Open", toasts[before].ButtonText);

            DeviceService.Instance.Disconnect(suit.DeviceId);
            // Disconnecting is expected to clear the connected state and raise a warning toast.
            await Until(() => !button.HasConnectedDevices && toasts.Any(t => t.Type == NotificationType.Warning));
            // The new toasts are copied to a list first, so removing them does not change the
            // sequence being enumerated.
            foreach (var toast in toasts.Skip(before).ToList()) NotificationSystem.RemoveNotification(toast);
        }

        public override void Dispose()
        {
            // The registry folder is restored before base disposal. Afterwards the static
            // presenter is reset, but only while it still points at this test's presenter.
            WindowsRegistry.Folder = registry;
            base.Dispose();
            if (Assets.Studio2.Scripts.Views.SceneView.ScenePresenter.instance == presenter) Assets.Studio2.Scripts.Views.SceneView.ScenePresenter.instance = null;
        }
    }
}
