using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.Entities3DView;
using Assets.Studio2.Scripts.Views.SceneView.Entries;
using Stubs.DeviceService;
using StudioRuntimes.Utilities;
using UnityEngine;
using Xunit;

namespace Studio.Tests.SceneView
{
    public class CoilProOutlinerTests : OutlinerTestBase
    {
        protected override void BeforeSceneOpens()
        {
            base.BeforeSceneOpens();
            WireCoilPrefabs(() => View.Create<MeshRenderer>());
        }

        /// <summary>The visualizer's Coil Pro prefabs (the floor gradient and the inner radius), each a renderer with its material, as the scene holds them.</summary>
        internal static void WireCoilPrefabs(System.Func<MeshRenderer> create)
        {
            foreach (var field in new[] { "_coilFloorGradientPrefab", "_coilInnerRadiusPrefab" })
            {
                var (prefab, material) = (create(), (Material)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(Material)));
                typeof(Material).GetField("sheet", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(material, new MaterialPropertyBlock());
                prefab.material = material;
                prefab.gameObject.SetActive(false);
                Scene.Set(EntityVisualizer.Instance, field, prefab.gameObject);
            }
        }

        [Fact]
        public async Task A_coil_pro_switched_on_while_a_scene_is_open_shows_its_row_in_the_coil_pro_section()
        {
            await OpenScene();
            Connect(SimulatedDeviceKind.CoilPro, "Coil A");
            var row = Rows<SceneOutlinerGlobalPositionDeviceEntry>(SceneElementType.CoilPro).Single();
            Assert.Equal("Coil A", row.displayName);
            Assert.True(Presenter.CoilProHandler.GetAllSceneItems().Single().IsLive);
        }
    }
}
