/*
 * Tests scenes in signed-in runtimes with devices, recording, export, the command API and scene
 * sync. Each test starts from OpenNewScene. The device test connects a simulated suit to the
 * device service singleton and disconnects it in finally. The tests check that a suit shows up as
 * a live body-capture component paired through an undoable command, and that a take exports only
 * once the team's entitlements allow BVH. They also check that the command API checks the key in
 * its URL path and that a closed scene reopens from its local and file-store copies. Changes made
 * by a second runtime in the same scene must reach the first.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Entities.Animation;
using Entities.Components;
using Entities.Components.LiveInput;
using EntitiesExporters.Export;
using EntityTypes;
using EntityTypes.CommandApiTypes;
using GarmeDor;
using GarmeDor.models.assets;
using GarmeDor.models.auth;
using GarmeDor.models.ValueObjects;
using Newtonsoft.Json.Linq;
using Stubs.DeviceService;
using StudioRuntimes;
using StudioRuntimes.Exceptions;
using Xunit;

namespace Studio.Tests.Runtime
{
    [Collection("Settings")]
    public class SceneAndDeviceTests : RuntimeTestBase
    {
        /// <summary>
        /// One static client serves every request in the class.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient();

        [Fact]
        public async Task Actor_paired_to_a_suit_records_a_take_that_exports_when_the_plan_allows()
        {
            var (runtime, scene) = await OpenNewScene();
            var actor = await scene.CreateDefaultAsset(RmpAssetType.Person);
            var api = new TeamApi(Logger, AuthEnvironment.LocalHost) { AuthToken = () => runtime.loginAPI.userSession.idToken };
            // The server's asset list must include the new actor, matched by turning its GUID into
            // an AssetId.
            Assert.Contains(await api.ListAssets(scene.projectId, scene.sceneId), a => a.asset_id == AssetId.FromGuid(actor.guid) && a.AssetType == RmpAssetType.Person);

            var suit = new SimulatedDevice(SimulatedDeviceKind.Suit, "suit-" + Guid.NewGuid().ToString("N"), "Suit", 0x01020300, 0x01020300) { OverWiFi = true };
            DeviceService.Instance.Connect(suit);
            try
            {
                // Connecting adds exactly one body-capture component with the suit's id to the
                // scene world; Single throws otherwise.
                var input = scene.world.GetComponents<BodyCaptureComponent>().Single(c => c.DeviceID == suit.DeviceId);
                Assert.True(input.IsLive);
                Assert.True(runtime.JalvorixDeviceManager.TryGetDevice(suit.DeviceId, out var device));
                Assert.Same(input, device.GetInputDevice());

                var newton = actor.GetComponentInChildren<NewtonComponent>();
                runtime.InputPairingManager.PairLiveInputWithActor(scene, newton, input, true);
                Assert.True(newton.IsPairedToBodyCapture(true));
                // Undo removes the pairing and Redo restores it; the command list then holds a
                // single pairing command.
                scene.Undo();
                Assert.False(newton.IsPairedToBodyCapture(true));
                scene.Redo();
                Assert.Equal(new[] { "PairNewtonWithBodyCapture" }, scene.SceneCommands.Select(c => c.CommandName));

                var animator = scene.worldAnimatorController;
                Assert.True(await animator.Record(TimeLong.zero, "Take", null));
                var take = await animator.StopRecording(new TimeLong(2, 1f), null, true, true);
                var clip = take.GetClips().OfType<AnimationClip>().Single();
                Assert.True(await scene.CreateClip(clip));

                var exported = new TaskCompletionSource<Exception>();
                var task = new ExportTask { ExportDirectory = DataPath, FileName = "take", ClipGuidsToExport = new[] { take.guid }, Options = { Format = ExportFormats.BVH } };
                // The success callback sets null and the failure callback sets the exception, so
                // awaiting the source yields null or the error.
                await runtime.ScheduleExportTask(scene, task, new Progress<float>(), new CancellationTokenSource(), null, () => exported.SetResult(null), null, e => exported.SetResult(e));
                // With the team's starting entitlements, BVH export fails with an entitlement
                // violation.
                Assert.IsType<EntitlementAccessViolationException>(await Within(exported));

                // The server entitlements are changed to a plan that allows BVH, and LoadTeams,
                // reached through the concrete type, makes the runtime read them again; the same
                // task object is then scheduled a second time.
                Server.TeamEntitlements[runtime.teamAPI.selectedTeamId.Value] = JObject.Parse("{\"plan\":\"STARTER\",\"access_export_file_formats\":[\"BVH\"]}");
                await ((StudioRuntimes.FileAPI.Team.TeamAPI)runtime.teamAPI).LoadTeams();
                exported = new TaskCompletionSource<Exception>();
                await runtime.ScheduleExportTask(scene, task, new Progress<float>(), new CancellationTokenSource(), null, () => exported.SetResult(null), null, e => exported.SetResult(e));
                Assert.Null(await Within(exported));
                Assert.NotEmpty(Directory.GetFiles(DataPath, "*.bvh"));
            }
            finally
            {
                DeviceService.Instance.Disconnect(suit.DeviceId);
            }
        }

        [Fact]
        public async Task Command_api_starts_recording_of_the_active_scene_and_refuses_a_wrong_key()
        {
            var (runtime, scene) = await OpenNewScene();
            var started = new TaskCompletionSource<CommandAPIRecordingInput>();
            scene.onStartRecordingCommand += (_, input) => started.TrySetResult(input);
            int port = FreePort();
            runtime.StartCommandApi("secret", port);

            // The key is part of the URL path; a wrong key gets 401 and must not raise the
            // recording event.
            var wrong = await Http.PostAsync($"http://127.0.0.1:{port}/v1/1234/recording/start", new StringContent("{}"));
            Assert.Equal(401, (int)wrong.StatusCode);
            Assert.False(started.Task.IsCompleted);

            var ok = await Http.PostAsync($"http://127.0.0.1:{port}/v1/secret/recording/start", new StringContent("{\"filename\":\"Take 7\"}", Encoding.UTF8));
            Assert.Equal(200, (int)ok.StatusCode);
            // The filename from the JSON body reaches the scene's recording event.
            Assert.Equal("Take 7", (await Within(started)).filename);
        }

        [Fact]
        public async Task Closed_scene_reopens_from_its_local_copy_and_from_the_file_store_elsewhere()
        {
            var (runtime, scene) = await OpenNewScene();
            var actor = await scene.CreateDefaultAsset(RmpAssetType.Person);
            scene.RenameEntity(actor, "Ada");
            var (team, project, sceneId) = (scene.teamId, scene.projectId, scene.sceneId);
            // Unloading the only open scene leaves no active scene.
            runtime.UnloadScene(sceneId);
            Assert.Null(runtime.sceneManager.GetActiveIStudioScene());

            var reopened = await runtime.OpenScene(team, project, sceneId, null, false, false);
            // The rename survives the reload from the local copy.
            Assert.Equal("Ada", reopened.world.RootEntities.Single(e => e.guid == actor.guid).name);
            Assert.Equal(actor.guid, reopened.world.RootEntities.Single(e => e.guid == actor.guid).guid);

            runtime.UnloadScene(sceneId);
            // With the local file gone, the next open must come from the file store. Download is
            // polled up to 50 times at 20 ms until it returns the scene.
            File.Delete(((StudioRuntimes.Managers.SceneManager)runtime.sceneManager).GetLocalScenePath(sceneId));
            for (int i = 0; i < 50 && (await runtime.sceneSyncing.Download(team, project, sceneId)) == null; i++)
                await Task.Delay(20);
            var fromCloud = await runtime.OpenScene(team, project, sceneId, null, false, false);
            Assert.Contains(fromCloud.world.RootEntities, e => e.name == "Ada");
        }

        [Fact]
        public async Task Another_run_renaming_an_actor_and_undoing_it_reaches_the_open_scene_and_a_handle_commits_one_undoable_change()
        {
            var (runtime, scene) = await OpenNewScene();
            var actor = await scene.CreateDefaultAsset(RmpAssetType.Person);
            var name = actor.name;
            var other = await NewRuntime();
            // The second runtime shares the data folder, so refresh-token sign-in works as the
            // same user.
            Assert.True(await other.loginAPI.SignInWithRefreshToken());
            var otherScene = await other.OpenScene(scene.teamId, scene.projectId, scene.sceneId, null, false, false);
            var applied = new TaskCompletionSource<SerializedPropertyChange>();
            // The handler is attached before the remote rename, so the first applied change is
            // captured.
            scene.onRemoteChangesApplied += (_, change) => applied.TrySetResult(change);
            otherScene.RenameEntity(otherScene.world.RootEntities.Single(e => e.guid == actor.guid), "Bo");
            Assert.Equal(PropertyChangeObjectType.Edit, (await Within(applied)).GetChangeType());
            Assert.Equal("Bo", actor.name);
            applied = new TaskCompletionSource<SerializedPropertyChange>();
            // An undo in the other run also travels as a remote change and restores the original
            // name here.
            otherScene.Undo();
            await Within(applied);
            Assert.Equal(name, actor.name);

            Assert.True(StudioRuntimes.TransformHandles.TransformHandleFactory.TryRequestTransformHandle(actor, EntityTypes.Enums.TransformType.Position, scene, out var handle, out _));
            // Two continuous updates and one commit make a single undoable change, so one Undo
            // takes X from 2 back to 0, not to 1.
            handle.UpdateContinuous(new System.Numerics.Vector3(1, 0, 0));
            handle.UpdateContinuous(new System.Numerics.Vector3(2, 0, 0));
            handle.Commit();
            Assert.Equal(2, actor.transform.localPosition.X);
            scene.Undo();
            Assert.Equal(0, actor.transform.localPosition.X);
        }

        private static int FreePort()
        {
            // Binding port 0 lets the system choose a free loopback port; the listener is stopped
            // so the command API can bind that port.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
