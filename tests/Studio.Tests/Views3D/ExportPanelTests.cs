/*
 * Checks the export panel on a scene set up by SuitSceneTestBase. BeforeSceneOpens builds a shared
 * dropdown panel, a format field hooked to it and an inactive clip entry used as the clip list's
 * prefab, then wires the panel to the field and the entry. Pick opens the format dropdown, ticks
 * so its entries are built, and returns the entry with the given name. One test expects a locked
 * format to open the paywall and a free one to reach the scene's export options. The other exports
 * a recorded take with no folder set, then on a plan without file formats, then on a plan allowing
 * BVH.
 */
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI.Dropdowns.GenericDropdown;
using Studio2.Scripts.Views.ExporterView.UI;
using Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows;
using EntitiesExporters.Export;
using Jalvorix.Smartsuit.Studio;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Entities.Components;
using Entities.Components.LiveInput;
using GarmeDor.models.assets;
using Newtonsoft.Json.Linq;
using Studio.Tests.SceneView;
using Stubs.DeviceService;
using UnityEngine.UI;
using Xunit;

namespace Studio.Tests.Views3D
{
    public class ExportPanelTests : SuitSceneTestBase
    {
        ExportPanel panel;
        GenericDropdownField formats;
        GenericDropdownPanel dropdown;

        protected override void BeforeSceneOpens()
        {
            base.BeforeSceneOpens();
            dropdown = DropdownPanel();
            formats = View.Create<GenericDropdownField>(f =>
            {
                // The hook's identity decides which floating panel the field's open request shows,
                // here the dropdown panel created above.
                f.hookRequest = f.gameObject.AddComponent<FloatingPanelHookOnRequest>();
                f.hookRequest.identity = FloatingPanelIdentity.GENERIC_DROPDOWN_PANEL;
            });
            var entry = View.Create<Assets.Studio2.Scripts.Views.SceneView.UI.LACS.ExportClipEntry>();
            entry.gameObject.SetActive(false); // the list's prefab
            panel = View.Create<ExportPanel>(p =>
            {
                Scene.Set(p, "exportFormatDropdownField", formats);
                Scene.Set(Scene.Get<ExportClipsManager>(p, "exportClipsManager"), "prefabSource", entry.gameObject);
            });
        }

        DropdownSelectionEntry Pick(string name)
        {
            formats.RequestOpenDropdown();
            UnityEngine.PlayerLoop.Tick();
            // Single throws unless exactly one entry has the name; the null check skips entries
            // without a value.
            return dropdown.GetComponentsInChildren<DropdownSelectionEntry>().Single(e => e.value?.Name == name);
        }

        [Fact]
        public async Task A_locked_export_format_opens_the_paywall_and_a_free_one_is_kept_in_the_scene_options()
        {
            await OpenScene();
            var paywall = View.Create<GenericPaywallFloatingPanel>();
            var csv = Pick("CSV");
            // CSV is locked, so selecting it shows the paywall and leaves the format at FBX.
            Assert.True(csv.IsLocked);
            csv.RequestSelect();
            Assert.True(paywall.IsVisible);
            Assert.Equal("FBX", panel.ExportFormat);

            Pick("BVH").RequestSelect();
            Assert.Equal("BVH", panel.ExportFormat);
            // A free format is kept both by the panel and in the presenter's export options, and
            // choosing it closes the dropdown.
            Assert.Equal(ExportFormats.BVH, Presenter.GetExportOptions().Format);
            Assert.False(dropdown.IsVisible);
        }
    
        [Fact]
        public async Task Exporting_a_take_needs_the_plan_for_its_format_and_then_writes_the_file()
        {
            await SuitActor();
            // The take is recorded from zero and stopped at TimeLong(2, 1f); its clip item appears
            // asynchronously, so the test waits for it with Until.
            Assert.True(await Presenter.RequestRecord(EntityTypes.TimeLong.zero, "Take"));
            await Presenter.RequestStopRecord(new EntityTypes.TimeLong(2, 1f), null, false);
            await Until(() => Presenter.ClipHandler.GetAllSceneItems().Any());
            // Marking the only clip for export changes the button text to a count of one.
            Presenter.ClipHandler.GetAllSceneItems().Single().ToggleIsSelectedForExport();
            Assert.Equal("Export 1 clip", panel.ExportButtonText);
            panel.Export(); // no folder chosen yet
            // With no export directory set, the path inside the message is empty, which leaves two
            // spaces. The main window stays open after this failure.
            Assert.StartsWith("Export path  not found", Entities.Persistence.Notifications.NotificationSystem.notifications.Last().Message);
            Assert.True(panel.MainExportWindowVisible);
            StudioRuntimeUnity.playerPrefs.SetExportDirectory(DataPath);

            panel.Export();
            await Until(() => !panel.IsExporting);
            Assert.True(panel.ExportFinishedError); // the free plan exports no file format

            // The fake server's entitlements for the selected team become a starter plan granting
            // BVH, and LoadTeams reloads them so the runtime sees the change.
            Server.TeamEntitlements[Runtime.teamAPI.selectedTeamId.Value] = JObject.Parse("{\"plan\":\"STARTER\",\"access_export_file_formats\":[\"BVH\"]}");
            await ((StudioRuntimes.FileAPI.Team.TeamAPI)Runtime.teamAPI).LoadTeams();
            // After returning to the export window, BVH is picked again before exporting, and a
            // .bvh file is then expected in DataPath.
            panel.ReturnToExportWindow();
            Pick("BVH").RequestSelect();
            panel.Export();
            await Until(() => panel.ExportFinishedSuccess);
            Assert.NotEmpty(System.IO.Directory.GetFiles(DataPath, "*.bvh"));
        }
    }
}
