/*
 * Tests the outliner's Coil Pro and clip sections. A Coil Pro connected while a scene is open gets
 * its own row and is marked live. A take recorded by an actor whose gloves are on a coil becomes
 * the active clip, and its clip_recorded analytics event reports each glove's coil residual,
 * distance and signal flags. WireCoilPrefabs is static and internal, so other test classes give
 * the visualizer the same two Coil Pro prefabs before their scene opens.
 */
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.Entities3DView;
using Assets.Studio2.Scripts.Views.SceneView.Entries;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Helper;
using EntityTypes;
using GarmeDor.models.assets;
using Newtonsoft.Json.Linq;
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
            // The visualizer's two private prefab fields, each filled with a renderer and a
            // material.
            foreach (var field in new[] { "_coilFloorGradientPrefab", "_coilInnerRadiusPrefab" })
            {
                // The Material is made without running its constructor; reflection then puts a
                // MaterialPropertyBlock in its private sheet field.
                var (prefab, material) = (create(), (Material)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(typeof(Material)));
                typeof(Material).GetField("sheet", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(material, new MaterialPropertyBlock());
                prefab.material = material;
                // The prefab is inactive, so it stays hidden in the scene.
                prefab.gameObject.SetActive(false);
                Scene.Set(EntityVisualizer.Instance, field, prefab.gameObject);
            }
        }

        [Fact]
        public async Task A_coil_pro_switched_on_while_a_scene_is_open_shows_its_row_in_the_coil_pro_section()
        {
            await OpenScene();
            StudioRuntimeUnity.playerPrefs.ShowOnboardingContent = false;
            Connect(SimulatedDeviceKind.CoilPro, "Coil A");
            // Single asserts there is exactly one row in the Coil Pro section.
            var row = Rows<SceneOutlinerGlobalPositionDeviceEntry>(SceneElementType.CoilPro).Single();
            Assert.Equal("Coil A", row.displayName);
            Assert.True(Presenter.CoilProHandler.GetAllSceneItems().Single().IsLive);
            Assert.True(StudioRuntimeUnity.playerPrefs.HasDetectedCoilPro); // without onboarding too: its later connections check the firmware
        }

        [Fact]
        public async Task A_take_of_an_actor_whose_gloves_are_on_a_coil_pro_is_listed_as_the_active_clip_and_reports_the_coil_signal_each_glove_recorded()
        {
            var events = TrackEvents();
            await OpenScene();
            var milo = (await ActiveScene.CreateDefaultAsset(RmpAssetType.Person)).GetComponent<NewtonComponent>();
            var devices = new[] { Connect(SimulatedDeviceKind.Suit, "S-Milo"), Connect(SimulatedDeviceKind.GloveLeft, "L-Milo"), Connect(SimulatedDeviceKind.GloveRight, "R-Milo") };
            (devices[1].CoilResidual, devices[2].CoilResidual) = (0.2f, 0.1f); // their live data, once the coil's field reaches them
            // Each device's live input is found by its device ID and paired with the actor.
            var inputs = devices.Select(d => ActiveScene.world.GetComponents<BaseLiveInputComponent>().Single(c => c.DeviceID == d.DeviceId)).ToArray();
            foreach (var input in inputs) Presenter.PairLiveInputWithActor(milo, input);
            Connect(SimulatedDeviceKind.CoilPro, "Coil D");
            var (left, right) = ((SmartglovesComponent)inputs[1], (SmartglovesComponent)inputs[2]);
            // The right arm sensor sits at Y = 0.5, so its squared distance is 0.25; the left
            // stays at the origin, so its squared distance is 0.0.
            right.SetArmSensorPose(new System.Numerics.Vector3(0, 0.5f, 0), System.Numerics.Quaternion.Identity);

            Assert.True(await Presenter.RequestRecord(TimeLong.zero, "Take 1"));
            (left.CoilResidual, right.CoilSignalStatus) = (0.6f, CoilSignalStatus.SignalNone); // until the stop, the left glove's solve worsens and the right one loses the coil
            var guid = await Presenter.RequestStopRecord(new TimeLong(2, 1f), null, true);
            // One frame runs so the outliner lists the new clip.
            PlayerLoop.Tick();

            Assert.Equal(guid, ActiveScene.world.activeClip.guid);
            Assert.Equal(new[] { "Take 1" }, Rows<SceneOutlinerClipEntry>(SceneElementType.Clip).Select(r => r.displayName));
            var sent = JObject.Parse(events.ReadStored().Single(e => e.event_name == "clip_recorded").event_properties);
            // The left glove has the samples 0.2 and 0.6: the minimum is 0.2, the maximum 0.6 and
            // the average (0.2 + 0.6) / 2 = 0.4.
            Assert.Equal((0.2, 0.6, 0.4), ((double)sent["left_hand_emf_residual_min"], (double)sent["left_hand_emf_residual_max"], (double)sent["left_hand_emf_residual_avg"]));
            // The right average stays 0.1 because only its signal status changed; 0.25 is 0.5
            // squared from the right sensor's pose.
            Assert.Equal((0.1, 0.0, 0.25), ((double)sent["right_hand_emf_residual_avg"], (double)sent["left_hand_distance_sq_max"], (double)sent["right_hand_distance_sq_avg"]));
            // Neither glove is saturated, and only the right one, set to SignalNone, is reported
            // as having lost the signal.
            Assert.Equal((false, false, false, true), ((bool)sent["left_hand_emf_saturated"], (bool)sent["right_hand_emf_saturated"], (bool)sent["left_hand_signal_lost"], (bool)sent["right_hand_signal_lost"]));
        }
    }
}
