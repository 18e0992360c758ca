/*
 * Covers the dashboard's confirmation dialogs for deleting projects, scenes and presets, and the
 * text-input popup that names a new preset. DashboardPresenter routes each request to a dialog or
 * popup, which must be created first; confirming runs the async API call, and Until waits for the
 * runtime data and the dialog's visibility to settle. Enter confirms an open dialog, while
 * OnCancel closes it without deleting.
 */
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI.Elements;
using Assets.Studio2.Scripts.Views.DashboardView;
using Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard;
using Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard.Panels;
using EntitiesExporters.Export;
using Newtonsoft.Json.Linq;
using Studio2.Scripts.UI.Elements;
using StudioRuntimes.Presets;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

namespace Studio.Tests.Dashboard
{
    public class DashboardDialogsTests : DashboardTestBase
    {
        [Fact]
        public async Task Deleting_asks_first_cancel_keeps_the_project_and_enter_deletes_scene_then_project()
        {
            await Boot();
            var dialog = View.Create<ConfirmationDialogPanel>();
            View.Create<DashboardPresenter>();
            // The scenes panel is needed because its scene tile starts the scene deletion and its
            // count shows the result.
            var panel = EntriesPanel<DashboardSingleProjectScenesPanel, DashboardSingleProjectPanelInstancer>(View.Prefab<DashboardSceneEntry>(), out var scroll);
            var team = Runtime.teamAPI.selectedTeamId;
            var project = await Runtime.dashboardAPI.CreateProject(team, "P");
            await Runtime.dashboardAPI.CreateScene(team, project.project_id, "S");
            StudioUIManager.SelectProject(project);
            PlayerLoop.Tick();

            DashboardPresenter.instance.RequestRemoveProject(project);
            Assert.Equal("Delete project?", dialog.Title);
            // While the project still has scenes, its delete prompt counts them in bold.
            Assert.Contains("This will also delete <b>1 scene</b>", dialog.Description);
            // Cancelling only hides the dialog; the project is still there when it is removed
            // later.
            dialog.OnCancel();
            Assert.False(dialog.IsVisible);

            scroll.content.GetComponentInChildren<DashboardSceneEntry>().OpenDeleteSceneConfirmPanel();
            Assert.Equal("Delete scene?", dialog.Title);
            Press(Key.Enter);
            await Until(() => panel.ProjectScenesCount == "0 scenes" && !dialog.IsVisible);
            Assert.Empty(Runtime.dashboardAPI.dashboardData.scenes);

            // The project now has no scenes, and Enter deletes it once the dialog asks.
            DashboardPresenter.instance.RequestRemoveProject(project);
            Press(Key.Enter);
            await Until(() => Runtime.dashboardAPI.dashboardData.projects.Count == 0 && !dialog.IsVisible);
        }

        [Fact]
        public async Task A_preset_is_named_in_the_popup_which_needs_a_name_then_updated_and_deleted_after_confirming()
        {
            await Boot();
            // Gives the team a STARTER plan that allows two export presets; LoadTeams reloads the
            // teams so the runtime sees this entitlement.
            Server.TeamEntitlements[Runtime.teamAPI.selectedTeamId.Value] = JObject.Parse("{\"plan\":\"STARTER\",\"export_options_presets_limit\":2}");
            await ((StudioRuntimes.FileAPI.Team.TeamAPI)Runtime.teamAPI).LoadTeams();
            var dialog = View.Create<ConfirmationDialogPanel>();
            var popup = View.Create<GenericStringInputFloatingPanel>();
            View.Create<DashboardPresenter>();
            // The presets list is read once here and then watched as saves and deletes change it.
            var presets = Runtime.PresetsManager.GetPresets(StudioPresetType.EXPORT_OPTIONS);

            DashboardPresenter.instance.RequestAddPreset(StudioPresetType.Export, new ExportOptions());
            Assert.Equal("Add export options preset", popup.TitleText);
            // An empty name disables Confirm and shows the error.
            Assert.False(popup.CanConfirm);
            Assert.Equal("Field cannot be empty", popup.ErrorMessageText);
            // Calling the change handler directly stands in for typing into the field.
            popup.OnInputFieldValueChanged("Unreal");
            popup.InvokeConfirmAction();
            await Until(() => presets.Count == 1);
            var preset = (ExportOptionsStudioPreset)presets.Single();
            Assert.Equal("Unreal", preset.PresetName);

            // The update is async, so the test waits for the stored data to read 60.
            DashboardPresenter.instance.UpdatePreset<string>(preset, new ExportOptions { Framerate = 60 });
            await Until(() => preset.GetData<ExportOptions>().Framerate == 60);

            DashboardPresenter.instance.RequestRemovePreset(preset);
            Assert.Equal("Delete export options preset?", dialog.Title);
            Press(Key.Enter);
            await Until(() => presets.Count == 0 && !dialog.IsVisible);
        }
    }
}
