using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard;
using Assets.Studio2.Scripts.Views.UI.DashboardView.UI;
using Assets.Studio2.Scripts.Views.UserRatingView;
using GarmeDor;
using global::GarmeDor.models.inputs;
using global::GarmeDor.models.ValueObjects;
using Studio2.Scripts.Models;
using Studio2.Scripts.FilteredEventLists;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Studio.Tests.Dashboard
{
    public class DashboardHomeTests : DashboardTestBase
    {
        /// <summary>A strip of tiles on the home page: as wide as three tiles, its instancer filtered by the rule its scene names.</summary>
        T Strip<T, E>(RuleType rule) where T : ObjectGenericInstancer where E : Component => View.Create<T>(m =>
        {
            // The rule picks which dashboard items the instancer shows, such as recently edited
            // scenes or sample scenes.
            m.filterRuleType = rule;
            // Tiles go directly under the manager's own transform, each at least 100 wide, so the
            // 300-wide strip fits three.
            Scene.Set(m, "prefabSource", View.Prefab<E>(e => e.gameObject.AddComponent<LayoutElement>().minWidth = 100).gameObject);
            Scene.Set(m, "container", m.transform);
            m.gameObject.AddComponent<HorizontalLayoutGroup>();
            ((RectTransform)m.transform).sizeDelta = new Vector2(300, 100);
        });

        [Fact]
        public async Task Recent_scenes_show_the_teams_scenes_follow_a_new_one_and_open_from_a_tile()
        {
            await Boot();
            View.Create<UserRatingPanel>();
            var recent = Strip<DashboardRecentEntriesSceneManager, DashboardSceneEntry>(RuleType.RecentEditedScenes);
            var form = View.Create<CreateUpdateDashboardAssetPanel>();
            var team = Runtime.teamAPI.selectedTeamId;
            var project = await Runtime.dashboardAPI.CreateProject(team, "P");
            await Runtime.dashboardAPI.CreateScene(team, project.project_id, "Old");
            await SignInAgain();
            // With the one "Old" scene loaded, the strip has scenes and still offers to add more.
            Assert.True(recent.HasScenes && recent.CanAddScenes);

            recent.OpenCreateNewScenePanel();
            // The form preselects the parent project, here "P", the only project.
            Assert.Equal("P", form.SelectedParentName);
            Input.TypeText("New\n");
            PlayerLoop.Tick();
            form.CreateOrUpdate();
            // Until<T> keeps ticking until the lookup finds the scene, that is, until it returns
            // something other than null.
            var created = await Until(() => Runtime.dashboardAPI.dashboardData.scenes.SingleOrDefault(s => s.name == "New"));
            // Creating from this strip also opens the new scene.
            await SceneOpened(created);
            PlayerLoop.Tick();
            // After the opened scene's frame, the most recently edited scene leads the strip.
            Assert.Equal(new[] { "New", "Old" }, recent.GetComponentsInChildren<DashboardSceneEntry>().Select(t => t.SceneName));

            var old = recent.GetComponentsInChildren<DashboardSceneEntry>()[1];
            old.OpenScene();
            await SceneOpened(old.value);
        }

        [Fact]
        public async Task A_sample_scene_tile_copies_the_sample_into_the_samples_project_and_opens_the_copy()
        {
            var sampleTeam = TeamId.FromString(Stubs.AppSync.AppSyncStandIn.SAMPLE_TEAM_ID);
            await Boot();
            View.Create<UserRatingPanel>();
            // A second API client, using the signed-in user's token, writes a scene straight into
            // the sample team without going through the runtime.
            var api = new TeamApi(Logger, global::GarmeDor.models.auth.AuthEnvironment.LocalHost) { AuthToken = () => Runtime.loginAPI.userSession.idToken };
            await api.CreateScene(new RmpCreateScene { team_id = sampleTeam, name = "Boxing" });
            var samples = Strip<DashboardSampleScenesPanelManager, DashboardSampleSceneEntry>(RuleType.SampleScenes);
            await SignInAgain();
            Assert.True(samples.IsSampleScenesAvailable);

            // Opening a sample copies it into the samples project, opens the copy and selects that
            // project.
            samples.GetComponentInChildren<DashboardSampleSceneEntry>().OpenSampleScene();
            var copy = await Until(() => Runtime.dashboardAPI.dashboardData.scenes.SingleOrDefault(s => s.name == "Boxing"));
            await SceneOpened(copy);
            Assert.Equal(global::GarmeDor.models.RmpProject.SAMPLE_PROJECT_NAME, StudioUIManager.config.selectedProject.Value.name);
        }
    
        [Fact]
        public async Task Promo_tiles_show_the_downloaded_image_or_the_fallback_and_a_studio_link_opens_its_dashboard_tab()
        {
            var image = $"{Server.BaseUrl}/files/promo/1.png";
            (await new System.Net.Http.HttpClient().PutAsync(image, new System.Net.Http.ByteArrayContent(new byte[] { 1, 2, 3 }))).EnsureSuccessStatusCode();
            Server.PromoTiles.Add(new JObject { ["Id"] = "1", ["Title"] = "New motions", ["ImageUrl"] = image, ["Link"] = "studio/dashboard/motion-library", ["CreatedAt"] = 1 });
            // The second tile has no link, and no file exists at its image URL.
            Server.PromoTiles.Add(new JObject { ["Id"] = "2", ["Title"] = "Tips", ["ImageUrl"] = "tips", ["CreatedAt"] = 2 });
            await Boot();
            var tiles = View.Create<DashboardHomePromoTilesInstancer>(i => Scene.Set(i, "prefabSource", View.Prefab<DashboardHomePromoTile>().gameObject));
            // The promo tiles are waited for only after the current team is selected again.
            await Runtime.teamAPI.SelectTeam(Runtime.teamAPI.selectedTeamId);
            // Waits until two tiles exist and the first tile's image has replaced its fallback,
            // then returns both tiles as a pair.
            var (news, tips) = await Until(() => tiles.GetComponentsInChildren<DashboardHomePromoTile>() is { Length: 2 } t && !t[0].ShowFallbackThumbnail ? (t[0], t[1]) : default);
            Assert.Equal(("New motions", true), (news.displayName, news.HasLink));
            Assert.True(tips.ShowFallbackThumbnail); // no image shipped under that name
            // Selecting a tile that has no link leaves the dashboard on Home.
            tips.RequestSelect();
            Assert.Equal(DashboardPanelsEnum.Home, StudioUIManager.uiContextManager.selectedDashboardPanelView.Value);

            news.RequestSelect();
            // The link "studio/dashboard/motion-library" maps to the Motion Library tab.
            Assert.Equal(DashboardPanelsEnum.MotionLibrary, StudioUIManager.uiContextManager.selectedDashboardPanelView.Value);
        }
    }
}
