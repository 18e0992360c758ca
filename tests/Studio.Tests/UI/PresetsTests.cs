/*
 * Tests the presets list against an export preset created through the team API: the presets
 * manager loads it, the list panel shows it, applying it changes the export options in player
 * prefs, and deleting it through the confirmation dialog empties the list. The usage text and
 * flags show a limit of zero custom presets, so both the panel and the manager refuse new ones.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI.Elements;
using Assets.Studio2.Scripts.UI.PresetsList;
using Assets.Studio2.Scripts.Views.DashboardView;
using EntitiesExporters.Export;
using GarmeDor;
using GarmeDor.models;
using GarmeDor.models.inputs;
using GarmeDor.models.auth;
using Jalvorix.Smartsuit.Studio;
using Newtonsoft.Json;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using StudioRuntimes.Presets;
using UnityEngine.InputSystem;
using Xunit;

namespace Studio.Tests.UI
{
    public class PresetsTests : UiTestBase
    {
        [Fact]
        public async Task Presets_list_applies_and_deletes_a_team_export_preset_and_keeps_the_free_plans_limit_in_force()
        {
            await OpenScene();
            // The team API is authenticated with the current session's token.
            var team = new TeamApi(Logger, AuthEnvironment.LocalHost) { AuthToken = () => Runtime.loginAPI.userSession.idToken };
            // The preset data is serialized ExportOptions with a framerate of 60, which applying
            // the preset later copies into player prefs.
            await team.CreatePreset(new RmpPresetInput { preset_id = Guid.NewGuid().ToString(), team_id = Runtime.teamAPI.selectedTeamId, name = "FBX 60",
                PresetType = RmpPresetType.EXPORT, preset_data = JsonConvert.SerializeObject(new ExportOptions { Framerate = 60d }) }, true);
            // Loads the presets so that the new preset is listed when the panel opens.
            await ((StudioRuntimes.Managers.PresetsManager)Runtime.PresetsManager).Load();
            var dialog = View.Create<ConfirmationDialogPanel>();
            View.Create<DashboardPresenter>();
            var panel = View.Create<PresetsListPanel>(p => Scene.Set(p.GetComponentInChildren<PresetsInstancer>(true), "prefabSource", Template<PresetsListEntry>()));
            var button = View.Create<OpenPresetsListButton>(b =>
            {
                Scene.Set(b, "_studioPresetType", StudioPresetType.EXPORT_OPTIONS);
                b.GetComponentInChildren<FloatingPanelHookOnRequest>(true).identity = FloatingPanelIdentity.PRESETS_LIST_PANEL;
            });

            button.OpenPresetsList();
            Assert.True(panel.IsVisible);
            var entry = panel.GetComponentsInChildren<PresetsListEntry>().Single();
            Assert.Equal(("FBX 60", "Update preset"), (entry.PresetName, entry.EditIconTooltipText));
            // "1/0" reads as one preset used out of a limit of zero, so the limit is reached and
            // adding is blocked.
            Assert.Equal(("1/0", true, false), (panel.CustomPresetsUsageText, panel.ShowLimitReachedUpgradeInfo, panel.CanAddNewCustomPresets));
            Assert.StartsWith("Upgrade to access ", panel.UpgradeBoxText);
            // The manager enforces the limit as well, not only the panel.
            await Assert.ThrowsAsync<InvalidOperationException>(() => Runtime.PresetsManager.AddPreset(StudioPresetType.EXPORT_OPTIONS, "More", new ExportOptions()));

            entry.RequestApplyPreset();
            Assert.Equal(60d, StudioRuntimeUnity.playerPrefs.ExportOptions.Framerate);
            Assert.False(panel.IsVisible);

            button.OpenPresetsList();
            UnityEngine.PlayerLoop.Tick(); // the rows of the last opening go at the frame's end
            panel.GetComponentsInChildren<PresetsListEntry>().Single().RequestDeletePreset();
            Assert.StartsWith("Delete ", dialog.Title);
            // Enter confirms the dialog; deletion completes asynchronously, so the test waits for
            // the usage text to reach "0/0".
            Press(Key.Enter);
            await Until(() => panel.CustomPresetsUsageText == "0/0");
            Assert.True(panel.HasNoPresets);
        }
    }
}
