using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI.Dropdowns.GenericDropdown;
using Studio2.Scripts.Views.ExporterView.UI;
using Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows;
using EntitiesExporters.Export;
using Jalvorix.Smartsuit.Studio;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio.Tests.Support;
using UnityEngine.UI;
using Xunit;

namespace Studio.Tests.Views3D
{
    public class ExportPanelTests : SceneTestBase
    {
        ExportPanel panel;
        GenericDropdownField formats;
        GenericDropdownPanel dropdown;

        protected override void BeforeSceneOpens()
        {
            dropdown = View.Create<GenericDropdownPanel>(p =>
            {
                p.gameObject.AddComponent<LayoutElement>();
                p.gameObject.AddComponent<ScrollRect>();
                var entries = p.GetComponentInChildren<GenericDropdownManager>(true);
                entries.gameObject.AddComponent<VerticalLayoutGroup>();
                Scene.Set(entries, "prefabSource", View.Create<DropdownSelectionEntry>(e => e.transform.SetParent(entries.transform.parent)).gameObject);
            });
            formats = View.Create<GenericDropdownField>(f =>
            {
                f.hookRequest = f.gameObject.AddComponent<FloatingPanelHookOnRequest>();
                f.hookRequest.identity = FloatingPanelIdentity.GENERIC_DROPDOWN_PANEL;
            });
            panel = View.Create<ExportPanel>(p => Scene.Set(p, "exportFormatDropdownField", formats));
        }

        DropdownSelectionEntry Pick(string name)
        {
            formats.RequestOpenDropdown();
            UnityEngine.PlayerLoop.Tick();
            return dropdown.GetComponentsInChildren<DropdownSelectionEntry>().Single(e => e.value?.Name == name);
        }

        [Fact]
        public async Task A_locked_export_format_opens_the_paywall_and_a_free_one_is_kept_in_the_scene_options()
        {
            await OpenScene();
            var paywall = View.Create<GenericPaywallFloatingPanel>();
            var csv = Pick("CSV");
            Assert.True(csv.IsLocked);
            csv.RequestSelect();
            Assert.True(paywall.IsVisible);
            Assert.Equal("FBX", panel.ExportFormat);

            Pick("BVH").RequestSelect();
            Assert.Equal("BVH", panel.ExportFormat);
            Assert.Equal(ExportFormats.BVH, Presenter.GetExportOptions().Format);
            Assert.False(dropdown.IsVisible);
        }
    }
}
