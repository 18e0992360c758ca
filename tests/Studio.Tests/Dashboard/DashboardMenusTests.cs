using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard;
using Newtonsoft.Json.Linq;
using Stubs.AppSync;
using Xunit;

namespace Studio.Tests.Dashboard
{
    public class DashboardMenusTests : DashboardTestBase
    {
        [Fact]
        public async Task Team_menu_shows_the_free_plan_switches_to_the_other_team_with_its_entitlements_and_the_user_menu_signs_out()
        {
            await Boot();
            var user = Runtime.loginAPI.user.userId.Value;
            var teams = ((Dictionary<string, Dictionary<string, JObject>>)typeof(AppSyncStandIn).GetField("_tables", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Server))["teams"];
            teams["studio-b"] = JObject.FromObject(new
            {
                type = "STUDIO", name = "Studio B", team_id = "studio-b", rmp_owners = new string[0], rmp_billing_admins = new string[0], rmp_members = new string[0],
                rmp_creators = new[] { user }, rmp_viewers = new string[0], deleted = false, created_at = DateTime.UtcNow, created_by = user,
            }); // the user was invited to a second team
            Server.TeamEntitlements["studio-b"] = JObject.Parse("{\"plan\":\"STARTER\",\"access_livestreaming\":true,\"offline_days\":30}");
            await ((StudioRuntimes.FileAPI.Team.TeamAPI)Runtime.teamAPI).LoadTeams();
            var summary = View.Create<DashboardTeamSummaryFloatingPanel>();
            // The starting team has no entitlements set, so the summary shows the upsell and both
            // features as unavailable.
            Assert.True(summary.ShowUpsellInfo);
            Assert.Equal(("Livestreaming not available", "Face Capture not available"), (summary.LivestreamingText, summary.FaceCaptureAccessText));

            var others = View.Create<TeamEntriesManager>(m =>
            {
                // This rule hides the selected team, so the menu lists only the teams the user can
                // switch to.
                m.filterRuleType = Studio2.Scripts.FilteredEventLists.RuleType.HideSelectedTeam;
                Scene.Set(m, "prefabSource", View.Prefab<GenericTeamEntry>().gameObject);
            });
            // Wires the menu to this entries manager, in place of the one the scene would supply.
            var menu = View.Create<DashboardUserPanelFloatingPanel>(p => Scene.Set(p, "teamEntriesManager", others));
            menu.OpenFloatingPanel();
            Assert.True(menu.AreTeamsAvailableForSelection);
            var other = Assert.Single(others.GetComponentsInChildren<GenericTeamEntry>()); // the selected team is not offered
            Assert.Equal("Studio B", other.displayName);
            var loaded = new TaskCompletionSource<bool>();
            // The switch counts as done when the new team's dashboard data has loaded.
            Runtime.dashboardAPI.onDashboardDataLoaded += (_, _) => loaded.TrySetResult(true);
            other.RequestSelect();
            await Within(loaded);
            await Task.Delay(300); // the new team's device access is checked after its dashboard
            Assert.Equal(("studio-b", "Studio B"), (Runtime.teamAPI.selectedTeamId.Value, summary.TeamName));
            Assert.False(menu.IsVisible);
            Assert.False(summary.ShowUpsellInfo);
            // The summary now reflects studio-b's entitlements: livestreaming and a 30-day offline
            // license.
            Assert.Equal(("Livestreaming available", "30 days offline license"), (summary.LivestreamingText, summary.OfflineLicenseText));

            menu.OpenFloatingPanel();
            menu.SignOut();
            // Signing out clears the user and closes the menu.
            Assert.Null(Runtime.loginAPI.user);
            Assert.False(menu.IsVisible);
        }
    
        [Fact]
        public async Task Onboarding_opens_on_a_users_first_sign_in_only_and_turns_its_pages()
        {
            await Boot();
            // OnCanvas puts the panel on a Studio canvas, as floating panels are placed.
            var onboarding = OnCanvas<Assets.Studio2.Scripts.Views.DashboardView.OnboardingPanel>();
            await SignInAgain();
            // This user is not yet in the player prefs' first-time list, so signing in opens
            // onboarding and adds the user to that list.
            Assert.True(onboarding.IsVisible);
            Assert.Contains(Runtime.loginAPI.user.userId, StudioRuntimeUnity.playerPrefs.firstTimeLoggedUsers);
            onboarding.SetOnboardingPage(Assets.Studio2.Scripts.Views.DashboardView.OnboardingPanel.OnboardingPage.Third);
            // The Third page maps to the index 3.
            Assert.Equal(3, onboarding.OnboardingInt);
            onboarding.CloseFloatingPanel();

            await SignInAgain();
            // The user is now recorded, so a second sign-in leaves onboarding closed.
            Assert.False(onboarding.IsVisible);
        }
    }
}
