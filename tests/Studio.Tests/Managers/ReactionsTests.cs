/*
 * Tests how StudioRuntimeUnity reacts around open scenes and sessions. ReactionsTests opens a
 * scene, has a second runtime signed in with the refresh token change it, and checks the refresh
 * or close popup: refresh reopens a new scene object with the same id, and close returns to the
 * dashboard. It also checks copying a scene and the error code when copying one that does not
 * exist. SessionReactionsTests boots the whole Studio and checks the signed-in user in the UI
 * config and crash metadata, the notice when another device revokes this device's access, and that
 * signing out clears the user.
 */
using System;
using System.Linq;
using System.Reflection;
using Entities.Persistence.Notifications;
using GarmeDor;
using GarmeDor.models.auth;
using Stubs.Cognito;
using StudioRuntimes.Managers;
using UnityEngine;
using UnityEngine.CrashReportHandler;
using System.Threading.Tasks;
using global::GarmeDor.models.assets;
using Studio.Tests.Dashboard;
using Studio2.Scripts.Exceptions;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Views.SceneView.UI;
using UnityEngine.UI;
using Xunit;

namespace Studio.Tests.Managers
{
    /// <summary>What StudioRuntimeUnity does for the views with scenes: opening, refreshing or closing on another run's change, copying.</summary>
    public class ReactionsTests : DashboardTestBase
    {
        [Fact]
        public async Task Another_run_changing_the_open_scene_offers_a_refresh_that_reopens_it_with_the_change_or_closes_it()
        {
            await Boot();
            View.Create<Studio2.Scripts.UI.MessageBox.ErrorPopupPanel>();
            View.Create<Assets.Studio2.Scripts.Views.UserRatingView.UserRatingPanel>();
            Button refresh = View.Create<Button>(), close = View.Create<Button>();
            // Plain Buttons are set into the popup's private fields so the test can click them.
            var popup = OnCanvas<RefreshCloseScenePopupPanel>(p => { Scene.Set(p, "_refreshButton", refresh); Scene.Set(p, "_closeSceneButton", close); });
            var project = await Runtime.dashboardAPI.CreateProject(Runtime.teamAPI.selectedTeamId, "P");
            var scene = await Runtime.dashboardAPI.CreateScene(Runtime.teamAPI.selectedTeamId, project.project_id, "Walk");
            await StudioRuntimeUnity.OpenScene(scene, SceneOpenSources.PROJECTS_VIEW);
            var first = Runtime.sceneManager.GetActiveIStudioScene();
            Assert.Equal(MainStudioCanvas.Scene, StudioUIManager.uiContextManager.mainStudioCanvas.Value);
            // A second runtime on the same account stands for another Studio run.
            var other = await NewRuntime();
            Assert.True(await other.loginAPI.SignInWithRefreshToken());
            var otherScene = await other.OpenScene(scene.team_id, scene.project_id, scene.scene_id, null, false, false);

            // Adding a person asset in the other run is the change that must raise the popup in
            // this one.
            var actor = await otherScene.CreateDefaultAsset(RmpAssetType.Person);
            await Until(() => popup.IsVisible);
            Scene.Click(refresh);
            // Refresh loads a new scene object: a different instance from first, but with the same
            // scene id.
            await Until(() => Runtime.sceneManager.GetActiveIStudioScene() is { } reloaded && reloaded != first && reloaded.sceneId == scene.scene_id);
            Assert.False(popup.IsVisible);

            // Renaming the asset created above is a second remote change, which raises the popup
            // again.
            otherScene.RenameEntity(otherScene.world.RootEntities.Single(e => e.guid == actor.guid), "Bo");
            await Until(() => popup.IsVisible);
            Scene.Click(close);
            Assert.Null(Runtime.sceneManager.GetActiveIStudioScene());
            Assert.Equal(MainStudioCanvas.Dashboard, StudioUIManager.uiContextManager.mainStudioCanvas.Value);
        }

        [Fact]
        public async Task Copying_a_scene_lists_the_copy_in_the_project_and_copying_one_gone_fails_with_its_error_code()
        {
            await Boot();
            var project = await Runtime.dashboardAPI.CreateProject(Runtime.teamAPI.selectedTeamId, "P");
            var scene = await Runtime.dashboardAPI.CreateScene(Runtime.teamAPI.selectedTeamId, project.project_id, "Walk");

            await StudioRuntimeUnity.CopyScene("Walk copy", scene);
            // The copy shows up asynchronously, so the project's scene list is polled for its
            // name.
            await Until(() => Runtime.dashboardAPI.dashboardData.projectScenes[project.project_id].Any(s => s.name == "Walk copy"));

            // A fresh random id, so the backend has no such scene to copy.
            var gone = new global::GarmeDor.models.RmpScene { team_id = scene.team_id, project_id = project.project_id, scene_id = global::GarmeDor.models.ValueObjects.SceneId.FromString(System.Guid.NewGuid().ToString()) };
            // s_logger is static; it is set before the failing copy and put back to null in
            // finally so the change does not outlive this test.
            var log = typeof(StudioRuntimeUnity).GetField("s_logger", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            log.SetValue(null, Logger); // as the start sets it
            try { Assert.Equal(ErrorCode.COPY_SCENE_FAILED, (await Assert.ThrowsAsync<ErrorCodeException>(() => StudioRuntimeUnity.CopyScene("Lost copy", gone))).errorCode); }
            finally { log.SetValue(null, null); }
        }
    }

    /// <summary>What the started Studio (StudioRuntimeUnity's handlers of the runtime's events) shows on sign-in, on another device taking the access and on sign-out.</summary>
    [Collection("Unity")]
    public class SessionReactionsTests : IDisposable
    {
        /// <summary>
        /// Each test boots a whole Studio; Dispose destroys the ui object and then disposes the
        /// booted Studio.
        /// </summary>
        readonly BootedStudioTests booted = new BootedStudioTests();
        readonly GameObject ui = new GameObject("ui");

        public void Dispose() { UnityEngine.Object.DestroyImmediate(ui); booted.Dispose(); }

        T Run<T>(Task<T> job) => booted.Run(job);

        [Fact]
        public void Signing_in_shows_the_user_another_device_taking_the_access_tells_them_and_signing_out_forgets_the_user()
        {
            var (auth, email) = booted.SignIn(ui);
            // Sign-in must set the same user id in the UI config and in the crash report metadata
            // under "studioUserId".
            Assert.Equal(StudioRuntimeUnity.activeUser.userId, StudioUIManager.config.loggedInUser.Value.userId);
            Assert.Equal(StudioRuntimeUnity.activeUser.userId.Value, CrashReportHandler.GetUserMetadata("studioUserId"));

            // Gives auth a session whose id token the other device's TeamApi uses below.
            Run(auth.SignIn(email, "Passw0rdOne", default));
            // A DeviceLimitManager with device id "other" stands for a second computer on the same
            // account.
            var otherComputer = new DeviceLimitManager(Serilog.Log.Logger, new TeamApi(Serilog.Log.Logger, AuthEnvironment.LocalHost) { AuthToken = () => auth.Session.idToken }, "other", "Other");
            // The runtime is read from StudioRuntimeUnity's private static studio property to
            // reach its device manager and login controller.
            var runtime = (StudioRuntimes.StudioRuntime)typeof(StudioRuntimeUnity).GetProperty("studio", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            string thisComputer = runtime.deviceLimitManager.deviceId; // holds the plan's one device once its team is loaded
            // Polls for up to 10 seconds until this device is listed, so the revoke below has a
            // registered device to target.
            Assert.True(booted.boot.RunUntil(() => Run(runtime.loginController.ListUserDevices()).Any(d => d.devices.Any(x => x.device_id == thisComputer)), TimeSpan.FromSeconds(10)));
            // ContinueWith yields the task's exception, so null means the revoke completed without
            // error.
            Assert.Null(Run(otherComputer.RevokeDeviceAccess(StudioRuntimeUnity.selectedTeamId, thisComputer).ContinueWith(t => t.Exception)));
            Assert.True(booted.boot.RunUntil(() => NotificationSystem.notifications.Any(n => n.Message.StartsWith("You logged into Jalvorix Studio on another device")), TimeSpan.FromSeconds(10)));
            // The notice is removed so it does not stay in the shared static notification list.
            NotificationSystem.RemoveNotification(NotificationSystem.notifications.First(n => n.Message.StartsWith("You logged into")));

            StudioRuntimeUnity.loginAPI.SignOut();
            // Sign-out clears the user asynchronously, so the UI config is polled until the user
            // is null.
            Assert.True(booted.boot.RunUntil(() => StudioUIManager.config.loggedInUser.Value == null, TimeSpan.FromSeconds(10)));
            booted.Settle();
        }
    }
}
