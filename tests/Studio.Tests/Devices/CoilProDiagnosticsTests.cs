/*
 * Tests the Coil Pro diagnostics shown in the scene's selection details panel when a coil row in
 * the outliner is clicked. The diagnostics view, its full and inline entries and the single panel
 * section are built by hand, with Deep filling each entry's nested references and the prefab for
 * its paired glove rows. Devices are connected through the simulated device service, and the
 * player loop is ticked so rows and status update before each assertion.
 */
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
            // Coil prefabs are wired through the outliner tests' helper, with a plain MeshRenderer
            // for their models.
            SceneView.CoilProOutlinerTests.WireCoilPrefabs(() => View.Create<MeshRenderer>());
        }

        /// <summary>The entry as its prefab holds it: its references and theirs, three levels down, and the prefab of its glove rows.</summary>
        void Deep(Component entry)
        {
            // Each pass fills the components the previous pass created, so references are set
            // three levels deep.
            for (var level = 0; level < 3; level++)
                foreach (var part in entry.GetComponentsInChildren<MonoBehaviour>(true)) Fill(part);
            // The paired devices instancer needs a row prefab, or no glove rows could be listed.
            Scene.Set(entry.GetComponentInChildren<CoilProDiagnosticsPairedDevicesInstancer>(true), "prefabSource", Prefab<CoilProDiagnosticsPairedDeviceEntry>(e => Fill(e)).gameObject);
        }

        [Fact]
        public async Task Clicking_a_coil_pro_row_shows_its_diagnostics_with_no_coil_signal_while_no_glove_uses_it_then_the_live_glove_with_its_signal()
        {
            await Start(openScene: true);
            var (entry, inline) = (View.Create<CoilProDiagnosticsEntry>(Deep), View.Create<CoilProDiagnosticsInlineEntry>(Deep)); // the panel's two Coil Pro entries
            // Fill runs after the two entries are set, completing the diagnostics view's other
            // references.
            var diagnostics = View.Create<SceneDeviceDiagnostics>(d => { Scene.Set(d, "_coilProDiagnosticsEntry", entry); Scene.Set(d, "_coilProDiagnosticsInlineEntry", inline); Fill(d); });
            var section = View.Create<SceneSelectionDetailsPanelSection>(s => Scene.Set(s, "_sectionContent", diagnostics));
            View.Create<SceneSelectionDetailsPanel>(p => Scene.Set(p, "_sections", new List<SceneSelectionDetailsPanelSection> { section }));
            Assert.False(section.IsSectionVisible); // nothing selected

            // A wifi coil is connected and the loop ticked so the outliner builds a row for it.
            Connect(SimulatedDeviceKind.CoilPro, "Coil A", usb: false);
            PlayerLoop.Tick();
            Click(Rows<SceneOutlinerGlobalPositionDeviceEntry>(SceneElementType.CoilPro).Single().GetComponentInChildren<Studio2.Scripts.UI.MouseBehaviours.DoubleClickUIBehaviour>());

            Assert.True(section.IsSectionVisible && diagnostics.HasSelectedCoilProDevice);
            // With no glove using the coil, the entry reports that no Coil Pro is detected.
            Assert.Equal("No Coil Pro detected", entry.ConnectionStatus);

            Connect(SimulatedDeviceKind.GloveLeft, "Glove", usb: false).CoilResidual = 0.2f; // its live data, once a coil's field reaches it
            Connect(SimulatedDeviceKind.CoilPro, "Coil B", usb: false);
            PlayerLoop.Tick();
            // With two coils listed, Coil B's row is picked by its display name.
            Click(Rows<SceneOutlinerGlobalPositionDeviceEntry>(SceneElementType.CoilPro).Single(r => r.displayName.StartsWith("Coil B")).GetComponentInChildren<Studio2.Scripts.UI.MouseBehaviours.DoubleClickUIBehaviour>());
            PlayerLoop.Tick();
            Assert.Equal("Connected", entry.ConnectionStatus);
            // The glove's residual of 0.2 is shown as Good (80%), and it is the single paired
            // device listed.
            Assert.Equal("Good (80%)", entry.GetComponentsInChildren<CoilProDiagnosticsPairedDeviceEntry>().Single().StatusText);
        }
    }
}
