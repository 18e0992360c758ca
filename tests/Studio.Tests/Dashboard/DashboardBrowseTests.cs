/*
 * Checks the projects panel: its tile grid, sort toggle, paging on scroll and list layout, and the
 * project tile with its strip of scene tiles and its creator filter. ProjectsPanel builds the
 * panel as the dashboard scene wires it, and Tiles reads the project names in the order the grid
 * shows them. The data is created through the runtime's dashboard API, and SignInAgain then
 * reloads it so that panels built after the first sign-in receive it.
 */
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard;
using Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard.Panels;
using Studio2.Scripts.Managers;
using StudioRuntimes.FileAPI.Dashboard;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Studio.Tests.Dashboard
{
    public class DashboardBrowseTests : DashboardTestBase
    {
        /// <summary>The projects panel as the dashboard scene holds it: a grid and a list instancer of project tiles, each tile with its strip of scene tiles.</summary>
        DashboardProjectManager ProjectsPanel(out ScrollRect gridScroll)
        {
            // Each scene tile is at least 100 wide, so the 300-wide strip set below fits three of
            // them.
            var sceneTile = View.Prefab<DashboardSceneEntry>(e => e.gameObject.AddComponent<LayoutElement>().minWidth = 100);
            var tile = View.Prefab<DashboardProjectEntry>(e =>
            {
                // Reaches the project tile's inner scene manager by field name and gives it the
                // scene tile prefab to instance.
                var strip = Scene.Get<DashboardSceneManager>(e, "projectSceneManager");
                Scene.Set(strip, "prefabSource", sceneTile.gameObject);
                strip.gameObject.AddComponent<HorizontalLayoutGroup>();
                ((RectTransform)strip.transform).sizeDelta = new Vector2(300, 100);
            });
            var panel = EntriesPanel<DashboardProjectManager, DashboardProjectsPanelInstancer>(tile, out gridScroll);
            // Paging depends on this listener: without it, scrolling the grid never asks the panel
            // for more tiles.
            gridScroll.onValueChanged.AddListener(panel.OnScrollRectValueChanged);
            return panel;
        }

        /// <summary>
        /// Lists the names in child order, which is the order the grid shows them.
        /// </summary>
        static string[] Tiles(ScrollRect scroll) => Enumerable.Range(0, scroll.content.childCount)
            .Select(i => scroll.content.GetChild(i).GetComponent<DashboardProjectEntry>().ProjectName).ToArray();

        [Fact]
        public async Task Projects_show_as_tiles_sorted_by_the_order_toggle_grow_on_scroll_and_switch_to_list()
        {
            await Boot();
            var panel = ProjectsPanel(out var scroll);
            var team = Runtime.teamAPI.selectedTeamId;
            // The zero-padded names "P00" to "P22" sort by name in the same order they are
            // created.
            for (int i = 0; i < 23; i++)
                await Runtime.dashboardAPI.CreateProject(team, "P" + i.ToString("00"));
            await SignInAgain();
            Assert.Equal("23 projects", panel.ProjectsCount);
            // Only the first 20 of the 23 projects get tiles before the grid is scrolled.
            Assert.Equal(20, Tiles(scroll).Length);
            // Descending is the starting order, so P22 comes first.
            Assert.Equal("P22", Tiles(scroll)[0]);

            Scene.Get<Studio2.Scripts.Views.DashboardView.UI.SortingController>(panel, "SortingController").ToggleSortOrder();
            PlayerLoop.Tick();
            Assert.Equal("P00", Tiles(scroll)[0]);
            // The toggled order is saved to the player prefs that Boot loads from this test's own
            // data folder.
            Assert.False(StudioRuntimeUnity.playerPrefs.dashboardSortingOptions.GetSortingOption(DashboardPanelsEnum.Projects).IsDescending);

            // A scroll delta of -1000 moves the grid to its end, and the listener added in
            // ProjectsPanel then loads the three remaining tiles.
            scroll.OnScroll(new PointerEventData(EventSystem.current) { scrollDelta = new Vector2(0, -1000) });
            PlayerLoop.Tick();
            Assert.Equal(23, Tiles(scroll).Length);

            panel.SetListViewLayout();
            Assert.True(panel.IsLayoutListView);
            Assert.Equal(ViewLayoutType.List, StudioRuntimeUnity.playerPrefs.DashboardLayoutOptions.GetLayout(DashboardPanelsEnum.Projects));
        }
    
        [Fact]
        public async Task A_project_tile_counts_its_scenes_hides_creators_for_own_scenes_only_and_opens_a_scene_tile()
        {
            await Boot();
            var panel = ProjectsPanel(out var scroll);
            var team = Runtime.teamAPI.selectedTeamId;
            var project = await Runtime.dashboardAPI.CreateProject(team, "P");
            var rmpScene = await Runtime.dashboardAPI.CreateScene(team, project.project_id, "S");
            await SignInAgain();
            var tile = scroll.content.GetComponentInChildren<DashboardProjectEntry>();
            Assert.Equal("1 scene", tile.ScenesCountText);
            var sceneTile = tile.GetComponentInChildren<DashboardSceneEntry>();
            // The creator name is shown only after an async step, so the test waits frames for it.
            await Until(() => sceneTile.ShowCreatedByName);

            panel.ToggleShowOwnScenesOnly();
            Assert.True(panel.ShowOwnScenesOnly);
            // All the scenes are the user's own here, so the own-only filter hides the creator
            // name.
            Assert.False(sceneTile.ShowCreatedByName);

            // SceneOpened counts the rating options' tracked actions, so the rating panel must
            // exist before a scene is opened.
            View.Create<Assets.Studio2.Scripts.Views.UserRatingView.UserRatingPanel>();
            sceneTile.OpenScene();
            await SceneOpened(rmpScene);
            Assert.Equal(MainStudioCanvas.Scene, StudioUIManager.uiContextManager.mainStudioCanvas.Value);
        }
    }
}
