/*
 * Runs the offline scene types without a runtime. The constructor points Unity's data path into a
 * temp folder that holds a one-actor world file under StandaloneAssets. Dispose restores the path,
 * the standalone flag and the shader tools' static instance, then deletes the folder. The tests
 * cover loading that file through the shader tools and the standalone environment, outline layer
 * changes, and the dummy scene's takes, cameras, time shifts, retargeting constraints and FBX
 * import. Undo is checked for the time shift and the constraint.
 */
using System;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers.Dummy;
using Entities;
using Entities.Animation;
using Entities.Animation.Actions;
using Entities.Animation.ClipPlayer;
using Entities.Animation.Constraints;
using Entities.Animation.Layers;
using Entities.Animation.TimeTransform;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Persistence;
using Entities.Persistence.Serializer;
using EntitiesExporters.Export;
using EntitiesExporters.Importers.FBX;
using EntityTypes;
using EntityTypes.Animation;
using GarmeDor.models.assets;
using Studio.Tests.Support;
using Studio2.Scripts.DependencyInjection.Shared;
using Studio2.Scripts.Managers;
using Studio2.Scripts.TemporaryScripts;
using StudioRuntimes;
using Xunit;

namespace Studio.Tests.Dummy
{
    /// <summary>The offline scene (no cloud, no runtime): read from the data folder's StandaloneAssets, edited through
    /// undoable commands, opened by the standalone environment and its shader test tools.</summary>
    public class OfflineSceneTests : UnityScene, IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own folder and
        /// no files are shared between tests.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "studio-offline-" + Guid.NewGuid());
        /// <summary>
        /// Process-wide static values are saved here and put back in Dispose, since the constructor
        /// and the tests change them.
        /// </summary>
        readonly string _dataPath = UnityEngine.Application.dataPath;
        readonly bool _standalone = StudioRuntimeUnity.isStandaloneUnityScene;

        public OfflineSceneTests()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "StandaloneAssets"));
            // The data path points inside the temp folder, beside the StandaloneAssets folder that
            // the world file goes into.
            UnityEngine.Application.dataPath = Path.Combine(_dir, "Data");
            var world = new World("offline");
            world.Add(new Entity("Actor"));
            // The world has one root entity, Actor. The load test finds it among the loaded root
            // entities, so this is the file the standalone loading reads.
            WorldSerializer.SaveToFileWorld(Path.Combine(_dir, "StandaloneAssets", "TwoActors_2Recordings_coil.entities"), world);
        }

        public override void Dispose()
        {
            base.Dispose();
            UnityEngine.Application.dataPath = _dataPath;
            StudioRuntimeUnity.isStandaloneUnityScene = _standalone;
            // Creating the tools sets this static instance, so it is cleared for the next test.
            ShaderTestUIController.instance = null;
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void The_shader_tools_load_button_opens_the_offline_scene_the_standalone_environment_injects()
        {
            var environment = Create<StudioStandaloneEnvironment>();
            var tools = Create<ShaderTestUIController>();
            IStudioScene loaded = null;
            // Records the scene the manager reports as loaded, so the test can check it is the
            // active one.
            environment.sceneManager.onSceneLoaded += (_, scene) => loaded = scene;

            tools.LoadScene();

            Assert.True(StudioRuntimeUnity.isStandaloneUnityScene);
            Assert.Same(environment.sceneManager.GetActiveIStudioScene(), loaded);
            Assert.Equal("Actor", Assert.Single(loaded.world.RootEntities).name);
        }

        [Fact]
        public void The_shader_tools_hands_mode_moves_each_outlined_test_object_to_the_hands_outline_layer()
        {
            var layers = new[] { "OutlineFull", "OutlineHandsOnly" };
            // The two outline layers are registered for this test only and removed in finally, so
            // that NameToLayer can resolve them.
            UnityEngine.LayerMask.Layers.AddRange(layers);
            try
            {
                var tools = Create<ShaderTestUIController>();
                var tested = Create<TestToggleShaderProperties>(t => t.gameObject.AddComponent<UnityEngine.MeshRenderer>());
                tested.ToggleOutline();
                Assert.Equal(UnityEngine.LayerMask.NameToLayer("OutlineFull"), tested.gameObject.layer);

                // Hands mode moves the object that is already outlined from the full outline layer
                // to the hands-only layer.
                tools.ToggleHandsShaderMode();

                Assert.Equal(UnityEngine.LayerMask.NameToLayer("OutlineHandsOnly"), tested.gameObject.layer);
            }
            finally
            {
                UnityEngine.LayerMask.Layers.RemoveAll(layers.Contains);
            }
        }

        [Fact]
        public async Task A_take_made_offline_joins_the_world_and_its_folder_but_is_not_deleted_while_still_syncing()
        {
            var scene = new StudioSceneDummy();
            // The take targets the dummy scene's first root entity.
            var take = new AnimationClip("take", scene.world.RootEntities[0].guid);
            var folder = scene.FindFolderById(await scene.CreateFolder("Takes", "/"));

            Assert.True(await scene.CreateClip(take));
            await scene.UpdateAssetToFolder(take, folder);

            Assert.Contains(take, scene.world.clipPlayers.SelectMany(p => p.GetClips()));
            Assert.Equal(folder.folderId, scene.GetFolderIdForAsset(take));
            // Deleting the take throws at this point. A take with an empty name is then refused
            // with ArgumentException.
            await Assert.ThrowsAsync<Exception>(() => scene.DeleteSceneElementLACS(take));
            await Assert.ThrowsAsync<ArgumentException>(() => scene.CreateClip(new AnimationClip("", take.mainTargetGuid)));
            await scene.DeleteFolder(folder);
            // Deleting the folder keeps the take but moves it to the empty folder id.
            Assert.Equal(global::GarmeDor.models.ValueObjects.FolderId.EmptyFolderId, scene.GetFolderIdForAsset(take));
        }

        [Fact]
        public async Task A_camera_added_offline_is_an_entity_of_the_world_until_deleted()
        {
            var scene = new StudioSceneDummy();

            var camera = await scene.CreateDefaultAsset(RmpAssetType.Camera);

            Assert.True(camera.TryGetComponent<CameraComponent>(out _));
            Assert.Contains(camera, scene.world.RootEntities);
            // Deletion returns true and removes the camera entity from the root list.
            Assert.True(await scene.DeleteSceneElementEntity(camera));
            Assert.DoesNotContain(camera, scene.world.RootEntities);
        }

        [Fact]
        public void Moving_a_layer_in_time_moves_what_it_plays_and_undo_puts_it_back()
        {
            var scene = new StudioSceneDummy();
            var actor = scene.world.RootEntities[0];
            var action = new TimeAction();
            // The actor's local x has keys of 0 at 0 s and 1 at 1 s, which gives 0.5 at 0.5 s.
            var x = action.fCurves.GetOrAdd(TimeAction.CurvePath(actor.guid, "localPosition.x"));
            x.AddKey(TimeLong.zero, 0f);
            x.AddKey(new TimeLong(1.0), 1f);
            var layer = new TimeActionInstanceLayer(action, TimeLong.zero);

            // A 2 s shift moves the layer's range from 0–1 to 2–3. Time 2.5 then samples the curve
            // at 0.5 s, so x = 0.5.
            scene.TimeTransformChangeCommand(new AnimationClip("take", actor.guid), layer, new BaseTimeTransform(new TimeLong(2.0)));

            Assert.Equal((new TimeLong(2.0), new TimeLong(3.0)), (layer.range.start, layer.range.end));
            layer.Evaluate(new TimeLong(2.5), scene.world);
            Assert.Equal(0.5f, actor.transform.localPosition.X, 4);
            // Undoing the command puts the range back to 0–1.
            scene.Undo();
            Assert.Equal((TimeLong.zero, new TimeLong(1.0)), (layer.range.start, layer.range.end));
        }

        [Fact]
        public void A_retargeting_constraint_added_to_a_take_puts_the_actors_pose_on_the_character_until_undone()
        {
            var scene = new StudioSceneDummy();
            // Builds a root with Hips and Spine bones, hips one unit up, and registers both as
            // humanoid bones with that pose stored as the reference. Both skeletons therefore
            // start the same.
            HumanoidComponent Skeleton(string name)
            {
                var root = new Entity(name);
                var hips = new Entity("Hips");
                var spine = new Entity("Spine");
                hips.SetParent(root);
                spine.SetParent(hips);
                hips.transform.localPosition = Vector3.UnitY;
                scene.world.Add(root);
                root.AddComponent<AnimatableComponent>();
                var humanoid = root.AddComponent<HumanoidComponent>();
                humanoid.SetBoneEntity(HumanBodyBone.Hips, hips);
                humanoid.SetBoneEntity(HumanBodyBone.Spine, spine);
                humanoid.SetAsReferencePose();
                return humanoid;
            }
            var (actor, character) = (Skeleton("Performer"), Skeleton("Character"));
            var clip = new AnimationClip("take", actor.entity.guid);
            var layer = new TimeActionInstanceLayer("Recording");
            clip.AddLayer(layer);
            // Half a radian about X on the performer's spine only. After the constraint is
            // evaluated, the character's spine must hold the same rotation, which is checked by a
            // dot product near 1.
            var turn = Quaternion.CreateFromAxisAngle(Vector3.UnitX, 0.5f);
            actor.GetBoneEntity(HumanBodyBone.Spine).transform.localRotation = turn;
            AnimatableComponent Animatable(HumanoidComponent h) => h.entity.GetComponent<AnimatableComponent>();

            scene.AddConstraintΤοSelectedEntity(clip, typeof(HumanoidRetargetingConstraint), Animatable(character), character, Animatable(actor), actor);
            layer.Evaluate(TimeLong.zero, scene.world);

            Assert.True(Quaternion.Dot(turn, character.GetBoneEntity(HumanBodyBone.Spine).transform.localRotation) > 0.9999f);
            scene.Undo();
            Assert.Empty(layer.action.constraints);
            // Undo removes the constraint, drops the character's animatable entry and clears the
            // layer's main target.
            Assert.Equal((null, null), (layer.animatables.Find(t => t.key == "Character"), layer.mainTarget.component));
            // A ToeBendConstraint with the same arguments is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => scene.AddConstraintΤοSelectedEntity(clip, typeof(ToeBendConstraint), Animatable(character), character, Animatable(actor), actor));
        }

        [Fact]
        public async Task An_FBX_file_the_program_exported_imports_as_an_entity_and_its_take()
        {
            var source = new World();
            var walker = new Entity("Walker");
            var leg = new Entity("Leg");
            leg.SetParent(walker);
            leg.transform.localPosition = new Vector3(0, -0.5f, 0);
            source.Add(walker);
            var action = new TimeAction();
            var legTurn = Quaternion.CreateFromYawPitchRoll(0.4f, 0.3f, 0.2f);
            float[] q = { legTurn.X, legTurn.Y, legTurn.Z, legTurn.W };
            // One key per rotation channel, filled from the quaternion in X, Y, Z, W order, so the
            // leg holds legTurn.
            for (var i = 0; i < 4; i++) action.fCurves.GetOrAdd(TimeAction.CurvePath(leg.guid, TimeAction.ROTATION_CHANNELS[i])).AddKey(TimeLong.zero, q[i]);
            var x = action.fCurves.GetOrAdd(TimeAction.CurvePath(walker.guid, "localPosition.x"));
            x.AddKey(TimeLong.zero, 0f);
            x.AddKey(new TimeLong(1.0), 1f);
            var clip = new AnimationClip("walk", walker.guid);
            clip.AddLayer(new TimeActionInstanceLayer(action, TimeLong.zero));
            source.AddClipPlayer(new ClipGroup("walk", new[] { clip }));
            // The export runs at 10 frames per second. Export returns paths, and the first one is
            // imported as the FBX.
            var options = new ExportOptions { Format = ExportFormats.FBX, Framerate = 10 };
            var fbx = ClipExporter.Export(source, new ExportTask { ExportDirectory = _dir, FileName = "walk", ClipGuidsToExport = new[] { source.clipPlayers[0].guid }, Options = options })[0];
            var scene = new StudioSceneDummy();

            Assert.True(await scene.ImportFBXFile(fbx, new FbxImporterOptions(), RmpAssetType.Person));

            var imported = scene.world.RootEntities.Last();
            Assert.Equal(("Walker", "Leg"), (imported.name, imported.children.Single().name));
            Assert.Equal(new Vector3(0, -0.5f, 0), imported.children.Single().transform.localPosition);
            scene.world.clipPlayers.Last().GetClips()[0].GetLayers()[0].Evaluate(new TimeLong(0.5), scene.world);
            // x rises from 0 to 1 over one second, so 0.5 s gives 0.5, compared to three decimal
            // places.
            Assert.Equal(0.5f, imported.transform.localPosition.X, 3);
            // The dot product is taken as an absolute value because q and -q are the same
            // rotation.
            Assert.True(Math.Abs(Quaternion.Dot(legTurn, imported.children.Single().transform.localRotation)) > 0.9999f);
            // A non-FBX file in the export folder is refused with InvalidDataException.
            await Assert.ThrowsAsync<InvalidDataException>(() => scene.ImportFBXFile(Path.Combine(_dir, "walk_export.log"), new FbxImporterOptions(), RmpAssetType.Person));
        }
    }
}
