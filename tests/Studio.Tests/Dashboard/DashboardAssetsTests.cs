/*
 * Drives the dashboard's create-and-edit form through its keyboard shortcut and its scene-tile
 * actions, the way a user would. Each test boots a signed-in runtime, builds only the views it
 * needs, acts through key presses, typed text and tile calls, and then checks both the view state
 * and the runtime's dashboard data. Async saves are awaited with Until, which ticks frames until
 * the form closes and the data has changed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard;
using Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard.Panels;
using Assets.Studio2.Scripts.Views.UI.DashboardView.UI;
using Studio2.Scripts.Views.DashboardView.UI.NewDashboard;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Studio.Tests.Dashboard
{
    public class DashboardAssetsTests : DashboardTestBase
    {
        /// <summary>
        /// The shortcut modifier is Left Ctrl on Windows and Left Meta elsewhere, matching the
        /// Windows and MacOs shortcut presets that Boot loads.
        /// </summary>
        static readonly Key Ctrl = OperatingSystem.IsWindows() ? Key.LeftCtrl : Key.LeftMeta;

        [Fact]
        public async Task New_project_keys_open_the_form_which_refuses_an_empty_name_and_creates_the_named_project()
        {
            await Boot();
            var tabs = View.Create<DashboardPanelManager>();
            var form = View.Create<CreateUpdateDashboardAssetPanel>();
            tabs.SetSelectedPanel(DashboardPanelsEnum.Projects);

            // Press holds Ctrl, then Shift, then N, one frame each, and then releases all of them;
            // the Projects tab must already be selected for this shortcut to open the form.
            Press(Ctrl, Key.LeftShift, Key.N);
            Assert.True(form.IsVisible);
            Assert.Equal("Create new project", form.TitleText);
            Assert.Equal("Please enter a name", form.ErrorMessage);
            // With the name still empty, Enter must leave the form open and create no project.
            Press(Key.Enter);
            Assert.True(form.IsVisible);
            Assert.Empty(Runtime.dashboardAPI.dashboardData.projects);

            Input.TypeText("Mocap day\n"); // typed into the focused name field, Enter ends the edit
            PlayerLoop.Tick();
            // This second Enter confirms the form, now that the name field holds "Mocap day".
            Press(Key.Enter);
            await Until(() => !form.IsVisible);
            Assert.Equal("Mocap day", Runtime.dashboardAPI.dashboardData.projects.Single().name);
            // Creating a project also selects it and switches the dashboard to that project's own
            // panel.
            Assert.Equal("Mocap day", StudioUIManager.config.selectedProject.Value.name);
            Assert.Equal(DashboardPanelsEnum.SingleProject, StudioUIManager.uiContextManager.selectedDashboardPanelView.Value);
        }
    
        [Fact]
        public async Task A_projects_scenes_panel_renames_and_copies_a_scene_through_the_form_and_backspace_goes_back()
        {
            await Boot();
            var form = View.Create<CreateUpdateDashboardAssetPanel>();
            // Builds the single-project scenes panel with grid and list scroll rects that hold
            // scene tiles; only the grid scroll rect is returned.
            var panel = EntriesPanel<DashboardSingleProjectScenesPanel, DashboardSingleProjectPanelInstancer>(View.Prefab<DashboardSceneEntry>(), out var scroll);
            var team = Runtime.teamAPI.selectedTeamId;
            var project = await Runtime.dashboardAPI.CreateProject(team, "P");
            await Runtime.dashboardAPI.CreateScene(team, project.project_id, "S");
            // Selecting the project fills the panel; the tick lets its title and its scene count
            // catch up.
            StudioUIManager.SelectProject(project);
            PlayerLoop.Tick();
            Assert.Equal(("P", "1 scene"), (panel.TitleText, panel.ProjectScenesCount));
            var tile = scroll.content.GetComponentInChildren<DashboardSceneEntry>();

            tile.OpenRenameScenePanel();
            Assert.Equal(("Rename scene", "Save"), (form.TitleText, form.SaveButtonText));
            // The leading backspace clears the old name, so that after Enter the field holds only
            // "Walk".
            Input.TypeText("\bWalk\n");
            PlayerLoop.Tick();
            form.CreateOrUpdate();
            await Until(() => tile.SceneName == "Walk" && !form.IsVisible);

            tile.OpenCopyScenePanel();
            // A copy shows the creator choice and prefills the name with " (copy)" added to the
            // current name.
            Assert.True(form.ShowCreatorSelection);
            Assert.Equal("Walk (copy)", Scene.Get<TMP_InputField>(form, "nameInputField").text);
            form.CreateOrUpdate();
            await Until(() => panel.ProjectScenesCount == "2 scenes" && !form.IsVisible);
            Assert.Contains(Runtime.dashboardAPI.dashboardData.scenes, s => s.name == "Walk (copy)" && s.project_id == project.project_id);

            // Backspace returns from a single project to the projects list.
            Press(Key.Backspace);
            Assert.Equal(DashboardPanelsEnum.Projects, StudioUIManager.uiContextManager.selectedDashboardPanelView.Value);
        }
    }
}
