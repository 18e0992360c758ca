/*
 * Round-trips takes through the world file. One test records a take from a simulated suit paired
 * to an actor, then unloads and reopens the scene. It compares the reopened take's identity,
 * layer, constraints, target and sampled pose with the recorded take. The other test uploads a
 * serialized world as a motion to the test server and checks that the motion library downloads it
 * as a character clip that plays. Pose resets the actor's hierarchy before evaluating the single
 * clip player.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Numerics;
using System.Threading.Tasks;
using Entities;
using Entities.Animation;
using Entities.Animation.Actions;
using Entities.Animation.Constraints;
using Entities.Animation.Layers;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Components.LiveInput;
using Entities.Persistence;
using Entities.Persistence.IWorld;
using Entities.Persistence.Serializer;
using EntityTypes;
using GarmeDor.models.assets;
using GarmeDor.models.ValueObjects;
using Newtonsoft.Json.Linq;
using Studio.Tests.Runtime;
using Stubs.DeviceService;
using Xunit;

namespace Studio.Tests.EntityModel
{
    /// <summary>The world file holds the world's takes beside its entities.</summary>
    [Collection("Settings")]
    public class WorldFileTakesTests : RuntimeTestBase
    {
        private static Vector3[] Pose(IWorldOfEntities world, Entity actor, double seconds)
        {
            // The actor is looked up by guid in the given world, because the reopened world holds
            // its own entity objects.
            actor = world.FindEntity(actor.guid);
            // Every transform is set to 9,9,9 first, so any value read back afterwards was set by
            // the take.
            foreach (var entity in actor.GetHierarchy()) entity.transform.localPosition = new Vector3(9, 9, 9);
            ((World)world).clipPlayers.Single().Evaluate(new TimeLong(seconds), world);
            return actor.GetHierarchy().Select(e => e.transform.localPosition).ToArray();
        }

        [Fact]
        public async Task A_recorded_take_is_in_the_scene_again_when_it_is_closed_and_reopened()
        {
            var (runtime, scene) = await OpenNewScene();
            var actor = await scene.CreateDefaultAsset(RmpAssetType.Person);
            // A unique device id for each run keeps this suit apart in the shared device service.
            // It is disconnected in finally.
            var suit = new SimulatedDevice(SimulatedDeviceKind.Suit, "suit-" + Guid.NewGuid().ToString("N"), "Suit", 0x01020300, 0x01020300) { OverWiFi = true };
            DeviceService.Instance.Connect(suit);
            try
            {
                var input = scene.world.GetComponents<BodyCaptureComponent>().Single(c => c.DeviceID == suit.DeviceId);
                runtime.InputPairingManager.PairLiveInputWithActor(scene, actor.GetComponentInChildren<NewtonComponent>(), input, true);
                Assert.True(await scene.worldAnimatorController.Record(TimeLong.zero, "Walk", null));
                // Moving the actor to (1, 0, 2) over one updated second gives, at 0.5 s, the
                // halfway pose (0.5, 0, 1) that is asserted below.
                actor.transform.localPosition = new Vector3(1, 0, 2);
                scene.worldAnimatorController.Update(1f);
                var take = await scene.worldAnimatorController.StopRecording(new TimeLong(2.0), null, true, true);
                var pose = Pose(scene.world, actor, 0.5);
                Assert.Equal(new Vector3(0.5f, 0, 1), pose[0]);
                // The scene is unloaded, so the reopened scene comes from what was saved.
                runtime.UnloadScene(scene.sceneId);

                var reopened = await runtime.OpenScene(scene.teamId, scene.projectId, scene.sceneId, null, false, false);
                var again = Assert.Single(reopened.world.clipPlayers);
                // The reopened take has the same guid, name and 2 s duration that it had when
                // recording stopped.
                Assert.Equal((take.guid, "Walk", 2f), (again.guid, again.name, again.GetDuration()));
                var layer = Assert.IsType<TimeActionInstanceLayer>(Assert.IsType<ActorClip>(again.GetClips().Single()).GetLayers().Single());
                var recorded = (TimeActionInstanceLayer)take.GetClips().Single().GetLayers().Single();
                Assert.Equal((recorded.FriendlyName, recorded.role, recorded.curveShortcuts.Count), (layer.FriendlyName, layer.role, layer.curveShortcuts.Count));
                Assert.Equal(recorded.action.constraints.Select(c => c.GetType()), layer.action.constraints.Select(c => c.GetType()));
                // The layer's main target is bound to the actor's animatable in the reopened
                // world.
                Assert.Same(reopened.world.FindEntity(actor.guid).GetComponentInChildren<AnimatableComponent>(), layer.mainTarget.component);
                Assert.Equal(pose, Pose(reopened.world, actor, 0.5));
            }
            finally
            {
                DeviceService.Instance.Disconnect(suit.DeviceId);
            }
        }

        [Fact]
        public async Task The_motion_library_gives_the_character_clip_of_a_motions_world_file()
        {
            var world = new World("Salsa");
            var character = new Entity("Dancer");
            world.AddEntityAsRoot(character);
            var action = new TimeAction();
            // The main target is set on the action, which lets the downloaded clip find its
            // dancer.
            action.SetAnimatableTarget(BaseLayer.MAIN_TARGET, character.AddComponent<AnimatableComponent>());
            var x = action.fCurves.GetOrAdd(TimeAction.CurvePath(character.guid, "localPosition.x"));
            x.AddKey(TimeLong.zero, 0f);
            // x rises from 0 to 1 over 2 s, so 1 s gives 0.5.
            x.AddKey(new TimeLong(2.0), 1f);
            var clip = new CharacterClip("Salsa", character.guid);
            clip.AddLayer(new TimeActionInstanceLayer(action, TimeLong.zero, null, "Body"));
            world.AddClipPlayer(clip);
            // Motion metadata for the test server. The world bytes are uploaded under the same id,
            // m1.
            Server.MotionAssets.Add(JObject.Parse("{\"id\":\"m1\",\"title\":\"Salsa\",\"price_category\":{\"id\":\"FREE\",\"price_usd\":0}}"));
            (await new HttpClient().PutAsync($"{Server.BaseUrl}/files/motion/m1", new ByteArrayContent(WorldSerializer.SerializeToBytes(world)))).EnsureSuccessStatusCode();
            var (runtime, _) = await SignedInRuntime();
            runtime.InitializeMotionLibrary(Logger, global::GarmeDor.models.auth.AuthEnvironment.LocalHost);

            var downloaded = await runtime.motionLibraryManager.DownloadMotionLibraryAnimationAsync(AssetId.FromString("m1"), false);
            Assert.Equal(("Salsa", 2f, "Body"), (downloaded.name, downloaded.GetDuration(), downloaded.GetBodyLayer().FriendlyName));
            Assert.True(downloaded.TryGetMainTargetEntity(out var dancer));
            // The clip is evaluated in its own downloaded world, so the dancer there moves to 0.5.
            downloaded.Evaluate(new TimeLong(1.0), downloaded.world);
            Assert.Equal(0.5f, dancer.transform.localPosition.X);
        }
    }
}
