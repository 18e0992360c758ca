/*
 * Checks how a connected simulated Coil Pro is drawn in the 3D view, by reading the material and
 * floor object held in its visualization's private fields. The coil prefabs are wired to mesh
 * renderers before the scene opens. One test moves the coil, checks the floor object and ring
 * radii, then hides the capture space from the outliner menu. The other pairs a glove with an
 * actor and assigns it the coil, then moves the glove's arm sensor near and far and finally
 * disconnects the coil.
 */
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.Entities3DView;
using Assets.Studio2.Scripts.Views.SceneView.Entries;
using Entities.Components;
using Entities.Components.LiveInput;
using GarmeDor.models.assets;
using Studio.Tests.SceneView;
using Stubs.DeviceService;
using StudioRuntimes.Utilities;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Views3D
{
    /// <summary>A Coil Pro in the 3D view: its capture space on the floor and the warning sphere when paired gloves come too close.</summary>
    public class CoilProCaptureSpaceTests : OutlinerTestBase
    {
        protected override void BeforeSceneOpens()
        {
            base.BeforeSceneOpens();
            CoilProOutlinerTests.WireCoilPrefabs(() => View.Create<MeshRenderer>());
        }

        /// <summary>
        /// Single throws unless the world holds exactly one coil component, so each test connects
        /// only one coil.
        /// </summary>
        CoilProComponent Coil() => ActiveScene.world.GetComponents<CoilProComponent>().Single();
        /// <summary>What the coil's visualization hands the renderer (a material, the floor ring).</summary>
        T Shown<T>(string field) => Scene.Get<T>(EntityVisualizer.Instance.FindVisualizedEntity(Coil().entity).GetCoilProVisualization(), field);

        [Fact]
        public async Task The_capture_space_lies_on_the_floor_under_the_coil_and_hides_from_the_outliner_menu()
        {
            await OpenScene();
            Connect(SimulatedDeviceKind.CoilPro, "Coil A");
            var floor = Shown<Material>("_captureSpaceMaterial");
            // The gradient alpha is 0.3 while the capture space shows; the menu's hide action sets
            // it to 0.
            Assert.Equal(0.3f, floor.GetFloat("_GradientAlpha"));
            var radius = floor.GetFloat("_Outer_Ring_Radius");
            // Moving the coil to (1, 2, 0) drops the floor object straight down to (1, 0, 0) and
            // shrinks the outer ring.
            Coil().entity.transform.localPosition = new System.Numerics.Vector3(1, 2, 0);
            PlayerLoop.Tick();
            Assert.Equal(new Vector3(1, 0, 0), Shown<GameObject>("_captureSpaceGameobject").transform.position);
            Assert.True(floor.GetFloat("_Outer_Ring_Radius") < radius); // higher up, the coil reaches less of the floor
            Assert.True(floor.GetFloat("_Inner_Ring_Radius") < floor.GetFloat("_Outer_Ring_Radius"));

            // The coil's outliner row must be the only global-position device row of type CoilPro.
            Choose(Rows<SceneOutlinerGlobalPositionDeviceEntry>(SceneElementType.CoilPro).Single(), "Hide capture space");
            Assert.Equal(0f, floor.GetFloat("_GradientAlpha"));
        }

        [Fact]
        public async Task A_paired_glove_too_close_to_the_coil_shows_the_warning_sphere_red_and_not_once_the_coil_is_off()
        {
            await OpenScene();
            var coilDevice = Connect(SimulatedDeviceKind.CoilPro, "Coil A");
            var gloveDevice = Connect(SimulatedDeviceKind.GloveLeft, "Glove L");
            var actor = await ActiveScene.CreateDefaultAsset(RmpAssetType.Person);
            // The glove component is picked by the device id of the simulated left glove.
            var glove = ActiveScene.world.GetComponents<SmartglovesComponent>().Single(g => g.DeviceID == gloveDevice.DeviceId);
            Presenter.PairLiveInputWithActor(actor.GetComponentInChildren<NewtonComponent>(), glove);
            glove.AssignCoilPro(Coil()); // what the glove's frames tell: it hears this coil
            var sphere = Shown<Material>("_innerRadiusMaterial");

            // With the arm sensor at 0.2 on x, the sphere is enabled and saturated; at 1 on x, it
            // is disabled.
            glove.SetArmSensorPose(new System.Numerics.Vector3(0.2f, 0, 0), System.Numerics.Quaternion.Identity);
            PlayerLoop.Tick();
            Assert.Equal(1f, sphere.GetFloat("_IsEnabled"));
            Assert.Equal(1f, sphere.GetFloat("_IsSaturated"));
            glove.SetArmSensorPose(new System.Numerics.Vector3(1f, 0, 0), System.Numerics.Quaternion.Identity);
            PlayerLoop.Tick();
            Assert.Equal(0f, sphere.GetFloat("_IsEnabled"));

            // The glove is brought close again before the coil disconnects, so the disabled sphere
            // comes from the disconnect, not from distance.
            glove.SetArmSensorPose(new System.Numerics.Vector3(0.2f, 0, 0), System.Numerics.Quaternion.Identity);
            PlayerLoop.Tick();
            DeviceService.Instance.Disconnect(coilDevice.DeviceId);
            PlayerLoop.Tick();
            Assert.Equal(0f, sphere.GetFloat("_IsEnabled"));
        }
    }
}
