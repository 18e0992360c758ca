/*
 * Runs sign-in, team, analytics and dashboard flows of whole runtimes in the local auth
 * environment. Most tests start from SignedInRuntime, which signs up, verifies and signs in a new
 * user. Some create further runtimes over the same data folder to see what a later run finds
 * there, such as a stored refresh token. The tests cover sign-out, a wrong password, the device
 * seat limit, a refused trial, analytics kept while nobody is signed in, and dashboard projects
 * and scenes.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GarmeDor;
using GarmeDor.models.auth;
using GarmeDor.models.inputs;
using StudioRuntimes.Login;
using StudioRuntimes.Mixpanel;
using StudioRuntimes.Managers;
using Xunit;

namespace Studio.Tests.Runtime
{
    [Collection("Settings")]
    public class LoginAndTeamTests : RuntimeTestBase
    {
        [Fact]
        public async Task Sign_in_loads_team_and_dashboard_and_the_next_run_signs_in_by_refresh_token()
        {
            var (runtime, email) = await SignedInRuntime("Ines", "Okafor");
            var user = runtime.loginAPI.user;
            // The display name is the given and family names joined by a space.
            Assert.Equal((email, "Ines Okafor"), (user.email, user.displayName));
            var team = Assert.Single(runtime.teamAPI.rootData.teams);
            Assert.Equal(team.team_id, runtime.teamAPI.selectedTeamId);
            // A new user's team has exactly one member, that user, who is also its admin.
            Assert.Equal(runtime.loginAPI.user.userId, Assert.Single(runtime.teamAPI.teamData.teamMembers).userId);
            Assert.True(runtime.loginAPI.user.isAdmin);

            // The second runtime shares the test's data folder, so refresh-token sign-in succeeds
            // from what the first run left there.
            var next = await NewRuntime();
            Assert.True(await next.loginAPI.SignInWithRefreshToken());
            Assert.Equal((user.userId, email, "Ines Okafor"), (next.loginAPI.user.userId, next.loginAPI.user.email, next.loginAPI.user.displayName));

            // Signing out forgets the token: the run after that shows the login form.
            next.loginAPI.SignOut();
            // The event is static, so the handler is removed in the finally block; otherwise it
            // would keep counting in later tests.
            int formShown = 0;
            System.EventHandler shown = (_, _) => formShown++;
            LoginController.onLoginFormShown += shown;
            var third = await NewRuntime();
            try { Assert.False(await third.loginAPI.SignInWithRefreshToken()); }
            finally { LoginController.onLoginFormShown -= shown; }
            // A failed refresh-token sign-in with no stored token shows the login form exactly
            // once.
            Assert.Equal(1, formShown);
        }

        [Fact]
        public async Task Wrong_password_fails_and_a_second_device_is_over_the_free_plan_limit()
        {
            var (runtime, email) = await SignedInRuntime();
            string failure = null;
            var other = await NewRuntime();
            // The handler keeps the failure reason that a wrong password must report as
            // "NotAuthorized".
            other.loginAPI.onUserLoginFail += (_, reason) => failure = reason;
            Assert.False(await other.loginAPI.SignIn(email, "Wrong0Password"));
            Assert.Equal("NotAuthorized", failure);

            // The runtime asks for this device's access only after the dashboard has loaded: wait for the seat.
            var devices = await runtime.loginAPI.ListUserDevices();
            // Polls at most 100 times at 50 ms, about five seconds, until the first runtime's
            // device seat is registered.
            for (var i = 0; i < 100 && devices.Single().devices.Count == 0; i++)
            {
                await Task.Delay(50);
                devices = await runtime.loginAPI.ListUserDevices();
            }
            Assert.Equal(runtime.deviceLimitManager.deviceId, devices.Single().devices.Single().device_id);
            // This TeamApi uses the first runtime's id token, so the device request below is made
            // as the same user from a second device.
            var api = new TeamApi(Logger, AuthEnvironment.LocalHost) { AuthToken = () => runtime.loginAPI.userSession.idToken };
            // A second device on the free plan gets null access.
            Assert.Null(await new DeviceLimitManager(Logger, api, "other-device", "Other").InvokeDeviceAccess(runtime.loginAPI.user.userId, runtime.teamAPI.selectedTeamId));
        }

        [Fact]
        public async Task A_refused_face_capture_trial_is_kept_in_the_team_entitlements()
        {
            var (runtime, _) = await SignedInRuntime();
            Assert.False(runtime.CommercialManager.GetSelectedTeamEntitlementsOrDefault().TrialRejected);
            // Starting the trial returns a false result, and afterwards the selected team's
            // entitlements report it as rejected.
            var trial = await runtime.session.StartS2FCTrialSubscription(runtime.teamAPI.selectedTeamId);
            Assert.False(trial.result);
            Assert.True(runtime.CommercialManager.GetSelectedTeamEntitlementsOrDefault().TrialRejected);
        }

        [Fact]
        public async Task Analytics_events_are_kept_until_a_signed_in_user_can_post_them()
        {
            var mixpanel = new MixpanelEventPersistenceSystem(Logger, Path.Combine(DataPath, "mixpanel"), AuthEnvironment.LocalHost, 60000);
            // With no static token, posting fails and the event stays on disk under the data
            // folder.
            MixpanelEventPersistenceSystem.AuthToken = null;
            await mixpanel.publisher.SendMixPanelEvent(new RmpMixpanelInput { event_name = "studio_started" });
            await mixpanel.TryPostAllStoredEvents(default);
            Assert.Single(mixpanel.processor.ReadStored());

            await SignedInRuntime();
            // Signing a user in through a runtime is enough for the next post attempt to send the
            // stored event and empty the store.
            await mixpanel.TryPostAllStoredEvents(default);
            Assert.Empty(mixpanel.processor.ReadStored());
            Assert.Contains(Server.TrackedEvents, e => (string)e["event_name"] == "studio_started");
            mixpanel.processor.StopListeningForNewMixpanelEvents();
            // After listening stops, an event still goes into the store and is sent by the
            // explicit post below.
            await mixpanel.publisher.SendMixPanelEvent(new RmpMixpanelInput { event_name = "late" }); // as the quit sequence does
            await mixpanel.TryPostAllStoredEvents(default);
            Assert.Contains(Server.TrackedEvents, e => (string)e["event_name"] == "late");
            mixpanel.Dispose();
        }

        [Fact]
        public async Task Dashboard_follows_creates_renames_and_deletes()
        {
            var (runtime, _) = await SignedInRuntime();
            var dashboard = runtime.dashboardAPI;
            var team = runtime.teamAPI.selectedTeamId;
            // The creates update the dashboard caches at once: project name, scene count and scene
            // list are right without a sync.
            var project = await dashboard.CreateProject(team, "P");
            var scene = await dashboard.CreateScene(team, project.project_id, "S");
            Assert.Equal("P", dashboard.GetProjectNameFromId(project.project_id));
            Assert.Equal(1, dashboard.GetProjectSceneCount(project.project_id));
            await dashboard.RenameScene(scene, "S2");
            Assert.Equal("S2", dashboard.GetSceneNameFromId(project.project_id, scene.scene_id));
            Assert.Single(dashboard.dashboardData.projectScenes[project.project_id]);
            Assert.True(dashboard.CanModifyOrDeleteAsset(runtime.loginAPI.user, scene));

            // After a full sync, a scene can be found by id alone with a null project id. Deleting
            // its project with true removes that scene along with it.
            await runtime.SyncDashboard(team);
            Assert.Equal("S2", dashboard.GetSceneNameFromId(null, scene.scene_id));
            await dashboard.DeleteProject(project.team_id, project.project_id, true);
            Assert.Null(dashboard.GetSceneFromId(null, scene.scene_id));
            Assert.Empty(dashboard.dashboardData.projects);
        }
    }
}
