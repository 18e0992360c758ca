using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.SceneView.Entries;
using Assets.Studio2.Scripts.Views.SceneView.RightPanel.SceneSelectionDetails;
using Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics;
using Stubs.DeviceService;
using StudioRuntimes.Utilities;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Devices
{
    /// <summary>The Coil Pro's diagnostics in the selection details panel.</summary>
    public class CoilProDiagnosticsTests : DevicesTestBase
    {
        protected override void BeforeSceneOpens()
        {
            base.BeforeSceneOpens();
            SceneView.CoilProOutlinerTests.WireCoilPrefabs(() => View.Create<MeshRenderer>());
        }

        /// <summary>The entry as its prefab holds it: its references and theirs, three levels down.</summary>
        static void Deep(Component entry)
        {
            for (var level = 0; level < 3; level++)
                foreach (var part in entry.GetComponentsInChildren<MonoBehaviour>(true)) Fill(part);
        }

        [Fact]
        public async Task Clicking_the_coil_pro_row_shows_its_diagnostics_with_no_coil_signal_while_no_glove_uses_it()
        {
            await Start(openScene: true);
            var (entry, inline) = (View.Create<CoilProDiagnosticsEntry>(Deep), View.Create<CoilProDiagnosticsInlineEntry>(Deep)); // the panel's two Coil Pro entries
            var diagnostics = View.Create<SceneDeviceDiagnostics>(d => { Scene.Set(d, "_coilProDiagnosticsEntry", entry); Scene.Set(d, "_coilProDiagnosticsInlineEntry", inline); Fill(d); });
            var section = View.Create<SceneSelectionDetailsPanelSection>(s => Scene.Set(s, "_sectionContent", diagnostics));
            View.Create<SceneSelectionDetailsPanel>(p => Scene.Set(p, "_sections", new List<SceneSelectionDetailsPanelSection> { section }));
            Assert.False(section.IsSectionVisible); // nothing selected

            Connect(SimulatedDeviceKind.CoilPro, "Coil A", usb: false);
            PlayerLoop.Tick();
            Click(Rows<SceneOutlinerGlobalPositionDeviceEntry>(SceneElementType.CoilPro).Single().GetComponentInChildren<Studio2.Scripts.UI.MouseBehaviours.DoubleClickUIBehaviour>());

            Assert.True(section.IsSectionVisible && diagnostics.HasSelectedCoilProDevice);
            Assert.Equal("No Coil Pro detected", entry.ConnectionStatus);
        }
    }
}
