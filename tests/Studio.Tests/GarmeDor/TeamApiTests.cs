/*
 * Exercises the team API against the AppSync stub end to end. It covers CRUD on projects, scenes,
 * assets, groups, textures and presets, presigned upload and download URLs checked with raw HTTP,
 * multipart uploads, asset change sync, avatars and thumbnails, live subscriptions, client-side
 * caching and error handling. Every test starts from a newly signed-in user and a random team id
 * supplied by the base class. The tests share the static settings, so they are placed in one xUnit
 * collection, which runs its tests one after another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using GarmeDor.models;
using ApiException = global::GarmeDor.ApiException;
using GarmeDor.models.assets;
using GarmeDor.models.inputs;
using GarmeDor.models.ValueObjects;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Studio.Tests.GarmeDor
{
    /// <summary>
    /// Any test class in this collection runs serially with the others, so no two tests rewrite
    /// SettingsManager at the same time.
    /// </summary>
    [Collection("Settings")]
    public class TeamApiTests : CloudTestBase
    {
        /// <summary>
        /// One shared client is used for the raw PUT and GET calls against the presigned URLs the
        /// API returns.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient();

        /// <summary>
        /// Creates a project named P and a scene S inside it. Most tests need both before they can
        /// create assets.
        /// </summary>
        private static async Task<(RmpProject, RmpScene)> ProjectAndScene(global::GarmeDor.TeamApi api, TeamId team)
        {
            var project = await api.CreateProject(new RmpCreateProject { team_id = team, name = "P" });
            var scene = await api.CreateScene(new RmpCreateScene { team_id = team, project_id = project.project_id, name = "S" });
            return (project, scene);
        }

        [Fact]
        public async Task Projects_and_scenes_are_created_listed_renamed_copied_and_deleted()
        {
            var (api, auth, team) = await Team();
            var (project, scene) = await ProjectAndScene(api, team);
            Assert.Equal(auth.Session.userId, project.created_by);
            Assert.Equal("CREATE", scene.operation);
            // The bound rules out a seconds-based timestamp, since any current count of seconds is
            // far below 10^12.
            Assert.True(scene.created_at > 1_000_000_000_000);

            Assert.Equal("P2", (await api.UpdateProject(new RmpProjectInput { team_id = team, project_id = project.project_id, name = "P2" })).name);
            Assert.Equal("S2", (await api.UpdateScene(new RmpSceneInput { project_id = project.project_id, scene_id = scene.scene_id, name = "S2" })).name);
            var copy = await api.CopyScene(new RmpCopySceneInput { team_id = team, project_id = project.project_id, scene_id = scene.scene_id, target_scene_name = "Copy" });
            Assert.Equal(scene.scene_id, copy.source_scene_id);
            Assert.Equal(project.project_id, copy.project_id);

            var listed = Assert.Single(await api.ListProjectsWithScenes(team));
            // Ordering by name makes the check independent of the order the server lists scenes
            // in.
            Assert.Equal(new[] { "Copy", "S2" }, listed.Scenes.Select(s => s.name).OrderBy(n => n));
            Assert.True((await api.DeleteScene(new RmpSceneInput { project_id = project.project_id, scene_id = scene.scene_id })).is_deleted);
            // After the original scene is deleted, only the copy is left in the project.
            Assert.Equal(copy.scene_id, Assert.Single(await api.ListScenes(team, project.project_id)).scene_id);
            await api.DeleteProject(new RmpProjectInput { team_id = team, project_id = project.project_id });
            Assert.Empty(await api.ListProjects(team));

            // This scene is created under the stub's sample team and has no project id, which is
            // what ListSampleScenes picks up.
            var sample = await api.CreateScene(new RmpCreateScene { team_id = TeamId.FromString(Stubs.AppSync.AppSyncStandIn.SAMPLE_TEAM_ID), name = "Sample" });
            Assert.Contains(await api.ListSampleScenes(), s => s.scene_id == sample.scene_id);
            var result = await api.CopySampleAssetsToNewScene(new RmpCopySampleAssetsInput { team_id = team, scene_id = sample.scene_id });
            // Copying sample assets is expected to create a project with the fixed sample name,
            // whose scene records the sample scene as its source.
            Assert.Equal(RmpProject.SAMPLE_PROJECT_NAME, result.destination_project.name);
            Assert.Equal(sample.scene_id, result.destination_scene.source_scene_id);
        }

        [Fact]
        public async Task Assets_and_groups_with_upload_and_download_urls()
        {
            var (api, _, team) = await Team();
            var (project, scene) = await ProjectAndScene(api, team);
            var take = await api.CreateAsset(new RmpCreateAsset(RmpAssetType.Take) { team_id = team, project_id = project.project_id, scene_id = scene.scene_id, name = "T" });
            Assert.Equal(RmpAssetType.Take, take.AssetType);
            // With upload set to true, the returned URL accepts a PUT. The URL fetched without it
            // then serves the same bytes back.
            var put = await api.GetAssetUrl(new RmpAssetUrlInput { team_id = team, asset_id = take.asset_id, upload = true });
            (await Http.PutAsync(put, new ByteArrayContent(new byte[] { 1, 2 }))).EnsureSuccessStatusCode();
            var get = await api.GetAssetUrl(new RmpAssetUrlInput { team_id = team, asset_id = take.asset_id });
            Assert.Equal(new byte[] { 1, 2 }, await Http.GetByteArrayAsync(get));
            Assert.Equal("T2", (await api.UpdateAsset(new RmpAssetInput { scene_id = scene.scene_id, asset_id = take.asset_id, name = "T2" })).name);

            // A file uploaded in parts to a temp URL becomes the new asset's file.
            var temp = await api.GetAssetUrlV2(new RmpAssetUrlInput { team_id = team, upload = true, multipart = new RmpMultipartUrlInput { part_count = 2 } });
            // Each part PUT returns an ETag. The tags are sent back with 1-based part numbers (i +
            // 1), so the server can put the parts together in order.
            var tags = new List<RmpMultipartPartInput>();
            for (var i = 0; i < 2; i++)
                tags.Add(new RmpMultipartPartInput((await Http.PutAsync(temp.multipart_urls[i], new ByteArrayContent(new[] { (byte)i }))).Headers.ETag.Tag, i + 1));
            var uploaded = await api.CreateAssetV2(new RmpCreateAsset(RmpAssetType.Character) { team_id = team, project_id = project.project_id,
                scene_id = scene.scene_id, temp_id = temp.temp_id, multipart_key = temp.multipart_key, multipart_upload_id = temp.multipart_upload_id, multipart_parts = tags.ToArray() });
            // Worked value: part 0 holds byte 0 and part 1 holds byte 1, so the assembled file
            // must read {0, 1}.
            Assert.Equal(new byte[] { 0, 1 }, await Http.GetByteArrayAsync(await api.GetAssetUrl(new RmpAssetUrlInput { team_id = team, asset_id = uploaded.asset_id })));

            var group = await api.CreateAssetGroupV2(new RmpAssetGroupInputV2 { team_id = team, project_id = project.project_id, scene_id = scene.scene_id, name = "G",
                assets = new[] { new RmpCreateAsset(RmpAssetType.Actor, clipSubType: RmpClipSubType.Actor_Clip) { name = "A" } } });
            Assert.Equal(RmpClipSubType.Actor_Clip, Assert.Single(group.assets).ClipSubType);
            Assert.Equal("G2", (await api.UpdateAssetGroup(new RmpAssetGroupInput { group_id = group.group_id, name = "G2" })).name);
            Assert.Single(await api.ListAssetGroups(project.project_id, scene.scene_id));
            await api.DeleteAssetGroup(new RmpAssetGroupInput { group_id = group.group_id });
            Assert.Empty(await api.ListAssetGroups(project.project_id, scene.scene_id));
            // The three assets are the take, the multipart character and the actor created inside
            // the group. Deleting the group is expected to leave its asset in place.
            Assert.Equal(3, (await api.ListAssets(project.project_id, scene.scene_id)).Count);

            var teamAsset = await api.CreateAsset(new RmpCreateAsset(RmpAssetType.Prop) { team_id = team, name = "Team prop" });
            Assert.Equal(teamAsset.asset_id, Assert.Single(await api.ListTeamAssets(team)).asset_id);
            Assert.Equal(4, (await api.GetTeamAssetsCount(team)).asset_count);
            Assert.True((await api.DeleteAsset(new RmpAssetInput { team_id = team, asset_id = teamAsset.asset_id })).is_deleted);
            Assert.Empty(await api.ListTeamAssets(team));
        }

        [Fact]
        public async Task Textures_and_presets()
        {
            var (api, _, team) = await Team();
            var (_, scene) = await ProjectAndScene(api, team);
            // The texture is keyed by an asset id that has no asset record. Uploading and
            // registering it must not require one.
            var asset = AssetId.FromGuid(Guid.NewGuid());
            var url = Assert.Single(await api.GetTextureUploadUrls(new RmpTextureUrlInput { team_id = team, asset_id = asset, texture_ids = new[] { "t1" } }));
            (await Http.PutAsync(url.url, new ByteArrayContent(new byte[] { 7 }))).EnsureSuccessStatusCode();
            // GetTextureURLForAsset is called without awaiting; the download URL comes straight
            // from the texture id and asset id.
            Assert.Equal(new byte[] { 7 }, await Http.GetByteArrayAsync(api.GetTextureURLForAsset("t1", asset)));
            await api.CreateTextureV2(new RmpTextureInput { team_id = team, scene_id = scene.scene_id, asset_id = asset, texture_id = "t1", name = "skin" });
            Assert.Equal("t1", Assert.Single(await api.ListSceneTextures(team, scene.scene_id)).texture_id);
            Assert.Equal("md5", (await api.UpdateTexture(new RmpTextureInput { texture_id = "t1", md5 = "md5" })).md5);
            await api.DeleteTexture(new RmpTextureInput { texture_id = "t1" });
            // Once the only texture is deleted, the team listing is empty.
            Assert.Empty(await api.ListTeamTextures(team));

            var preset = await api.CreatePreset(new RmpPresetInput { team_id = team, name = "FBX", PresetType = RmpPresetType.EXPORT, preset_data = "{}" });
            await api.CreatePreset(new RmpPresetInput { team_id = team, name = "Actor", PresetType = RmpPresetType.ACTOR });
            // Filtering by type returns only the export preset, even though an actor preset exists
            // too.
            Assert.Equal("FBX", Assert.Single(await api.ListPresets(RmpPresetType.EXPORT, team)).name);
            Assert.Equal("{\"fps\":30}", (await api.UpdatePreset(new RmpPresetInput { preset_id = preset.preset_id, preset_data = "{\"fps\":30}" })).preset_data);
            // Deleting with a team that does not own the preset returns null and leaves the preset
            // in place for the real delete that follows.
            Assert.Null(await api.DeletePreset(preset.preset_id, TeamId.FromString("other")));
            Assert.True((await api.DeletePreset(preset.preset_id, team)).is_deleted);
            Assert.Equal("Actor", Assert.Single(await api.ListPresets(team)).name);
        }

        [Fact]
        public async Task Scene_asset_changes_sync_after_the_last_server_timestamp()
        {
            var (api, auth, team) = await Team();
            // The scene and asset ids are arbitrary strings, because change sync does not check
            // that a scene or asset exists.
            var ids = new RmpSyncAssetChangesInput { team_id = team, scene_id = SceneId.FromString("s"), asset_id = AssetId.FromString("a") };
            ids.change_list = new List<RmpAssetChangeInput>
            {
                new RmpAssetChangeInput { Id = "1", client_ts = 5, property_path = "pos", property_data = "1" },
                new RmpAssetChangeInput { Id = "2", client_ts = 6, property_path = "rot", property_data = "2" }
            };
            var synced = await api.SyncSceneAssetChanges(ids);
            Assert.Equal(new[] { "pos", "rot" }, synced.change_list.Select(c => c.property_path));
            // The reply's last_server_ts is expected to equal the largest server timestamp among
            // the returned changes.
            Assert.Equal(synced.change_list.Max(c => c.server_ts), synced.last_server_ts);
            Assert.Equal(auth.Session.userId, synced.change_list[0].created_by);
            // Loading from the first change's server timestamp returns only changes stamped after
            // it, so only "rot" comes back.
            var load = new RmpLoadAssetChangesInput { scene_id = ids.scene_id, asset_id = ids.asset_id, last_synced_timestamp = synced.change_list[0].server_ts };
            Assert.Equal("rot", Assert.Single((await api.LoadSceneAssetChanges(load)).change_list).property_path);
            // The signed upload URL is expected to contain the scene and asset ids as path
            // segments.
            Assert.Contains("/changes/s/a/", await api.GetSignedUploadUrlAssetChanges(new RmpGetUploadUrlAssetChangesInput { scene_id = ids.scene_id, asset_id = ids.asset_id }));
        }

        [Fact]
        public async Task Avatars_thumbnails_promo_tiles_and_last_seen()
        {
            var (api, auth, team) = await Team();
            var (project, _) = await ProjectAndScene(api, team);
            var avatar = await api.UploadUserAvatar(Convert.ToBase64String(new byte[] { 9 }));
            Assert.Equal(new byte[] { 9 }, await Http.GetByteArrayAsync((await api.GetUserAvatar()).image_url));
            Assert.Equal(auth.Session.userId, (await api.CreateTeamUsersLastSeen(new RmpTeamUsersLastSeenInput { team_id = team })).user_id);
            Assert.Single(await api.ListTeamUsersLastSeen(team));
            Assert.Equal(avatar.image_url, Assert.Single(await api.GetTeamAvatars(team)).image_url);
            await api.DeleteTeamUsersLastSeen(new RmpTeamUsersLastSeenInput { team_id = team });
            Assert.Empty(await api.ListTeamUsersLastSeen(team));
            // After the user's last-seen record is deleted, the test expects no team avatar.
            Assert.Null(await api.GetTeamAvatar(team));

            await api.UploadSceneOrProjectThumbnail(new RmpProjectSceneThumbnailInput { team_id = team, project_id = project.project_id, is_project_thumb = true,
                base64_string = Convert.ToBase64String(Encoding.ASCII.GetBytes("jpg")) });
            // The project's thumbnail modification stamp is needed to build the thumbnail URL, so
            // it is read back from the listing after the upload.
            var stamp = (int)Assert.Single(await api.ListProjects(team)).thumbnail_last_modified;
            Assert.Equal("jpg", await Http.GetStringAsync(api.GetThumbnailURLForProject(project.project_id, stamp)));

            // Promo tiles are placed straight into the stub's collection, because the API only
            // reads them.
            Server.PromoTiles.Add(new JObject { ["id"] = "1", ["Title"] = "New", ["CreatedAt"] = 1 });
            Assert.Equal("New", Assert.Single(await api.ListPromoTiles(new RmpPromoTileInput { team_id = team })).Title);
        }

        [Fact]
        public async Task Live_events_follow_the_mutations()
        {
            var (api, _, team) = await Team();
            var projects = new TaskCompletionSource<RmpProject>();
            var scenes = new TaskCompletionSource<RmpScene>();
            var assets = new TaskCompletionSource<RmpAsset>();
            var sceneAssets = new TaskCompletionSource<RmpAsset>();
            // The team-level subscriptions are opened before anything is created so that the
            // creation events reach them. TrySetResult keeps the first event and ignores later
            // ones.
            Assert.True(await api.SubscribeToProjectEvents(team, p => projects.TrySetResult(p)));
            Assert.True(await api.SubscribeToSceneEvents(team, s => scenes.TrySetResult(s)));
            Assert.True(await api.SubscribeToAssetEvents(team, a => assets.TrySetResult(a)));
            var (project, scene) = await ProjectAndScene(api, team);
            // The scene-asset subscription needs the scene id, so it can only be opened after the
            // scene exists and before the asset is created.
            Assert.True(await api.SubscribeToSceneAssetEvents(scene.scene_id, a => sceneAssets.TrySetResult(a)));
            await api.CreateAsset(new RmpCreateAsset(RmpAssetType.Light) { team_id = team, project_id = project.project_id, scene_id = scene.scene_id, name = "L" });

            Assert.Equal(project.project_id, (await Within(projects)).project_id);
            Assert.Equal("CREATE", (await Within(scenes)).operation);
            Assert.Equal("L", (await Within(assets)).name);
            Assert.Equal(RmpAssetType.Light, (await Within(sceneAssets)).AssetType);

            var after = new List<RmpProject>();
            api.UnsubscribeToProjectEvents(team);
            Assert.True(await api.SubscribeToProjectEvents(TeamId.FromString("other"), after.Add));
            await api.UpdateProject(new RmpProjectInput { team_id = team, project_id = project.project_id, name = "again" });
            await Task.Delay(200);
            Assert.Empty(after);
        }

        [Fact]
        public async Task A_cached_query_answers_from_the_cache_until_this_client_makes_a_change()
        {
            var (api, _, team) = await Team();
            // A second client shares the same token but has its own cache, so its change does not
            // invalidate the first client's cached count.
            var other = new global::GarmeDor.TeamApi(Logger, global::GarmeDor.models.auth.AuthEnvironment.LocalHost) { AuthToken = api.AuthToken };
            Assert.Equal(0, (await api.GetTeamAssetsCount(team)).asset_count);
            await other.CreateAsset(new RmpCreateAsset(RmpAssetType.Prop) { team_id = team });
            Assert.Equal(0, (await api.GetTeamAssetsCount(team)).asset_count);
            await api.CreateAsset(new RmpCreateAsset(RmpAssetType.Prop) { team_id = team });
            Assert.Equal(2, (await api.GetTeamAssetsCount(team)).asset_count);
        }

        [Fact]
        public async Task Errors_give_null_or_throw_when_asked()
        {
            var (api, _, team) = await Team();
            // By default a failed call returns null. With throwOnError set, it raises an
            // ApiException whose message names the missing id.
            Assert.Null(await api.UpdateProject(new RmpProjectInput { project_id = ProjectId.FromString("missing") }));
            var e = await Assert.ThrowsAsync<ApiException>(() => api.UpdateProject(new RmpProjectInput { project_id = ProjectId.FromString("missing") }, throwOnError: true));
            Assert.Contains("missing", e.Message);

            // With an invalid token, the test expects a null result, the Forbidden result when
            // throwing is requested, and false from a subscription attempt.
            api.AuthToken = () => "not a token";
            Assert.Null(await api.ListProjects(team));
            Assert.Equal(ApiException.ApiResult.Forbidden, (await Assert.ThrowsAsync<ApiException>(() => api.ListProjects(team, throwOnError: true))).Result);
            Assert.False(await api.SubscribeToProjectEvents(team, _ => { }));
        }
    }
}
