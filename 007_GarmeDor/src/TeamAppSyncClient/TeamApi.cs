/*
 * Wraps a team-scoped GraphQL service behind typed async calls: methods pack their arguments into
 * an anonymous variables object, send a document from TeamSchema through the inherited Query,
 * Mutation or Subscribe helpers, and unwrap one field from the typed response. The constructors
 * resolve the API endpoint and realtime id from an AuthEnvironment, which is also kept for
 * building CDN URLs at the end of the class. Several create and delete mutations first fill a
 * blank event_properties on the caller's input with the default string given at construction.
 * Subscribe and Unsubscribe calls are paired by rebuilding the same subscription text from the
 * same ids.
 */
using GarmeDor.clients;
using GarmeDor.schemas;
using GarmeDor.models;
using GarmeDor.models.assets;
using GarmeDor.models.auth;
using GarmeDor.models.inputs;
using GarmeDor.models.ValueObjects;
using GarmeDor.models.responses;
using System.Collections.Generic;
using System.Threading.Tasks;
using Serilog;
using System;
using GarmeDor.core;
using GraphQL;

namespace GarmeDor
{
    /// <summary>
    /// The transport, caching and subscription bookkeeping come from AppSyncClient; this class only
    /// chooses documents, variables, cache and error options, and the response field to read.
    /// </summary>
    public class TeamApi : AppSyncClient
    {
        /// <summary>
        /// Kept after construction only for the CDN URL helpers; the API urls themselves are
        /// resolved once, in the base constructor call.
        /// </summary>
        private readonly AuthEnvironment _env;
        /// <summary>
        /// Fallback written into blank event_properties; it is null when the short constructor is
        /// used without it, so blank inputs then end up holding null.
        /// </summary>
        private readonly string _defaultEventProperties;

        /// <summary>
        /// Resolves the endpoint and realtime id from env through JalvorixUrls and hands them, with
        /// the policy, to AppSyncClient; ForContext&lt;TeamApi&gt;() gives the passed-on logger
        /// this type as Serilog's SourceContext. Since C# prefers the overload that needs no
        /// filled-in defaults, a three-argument call (logger, env, string) binds to the constructor
        /// below and gets the shared policy; only an explicit fourth argument, even an explicit
        /// null, reaches this one.
        /// </summary>
        public TeamApi(
            ILogger logger,
            AuthEnvironment env,
            string defaultEventProperties,
            ResiliencePolicy policy = null
        )
            : base(
                logger.ForContext<TeamApi>(),
                JalvorixUrls.GetTeamApiUrl(env),
                JalvorixUrls.GetTeamApiRealTimeId(env),
                policy
            )
        {
            _env = env;
            _defaultEventProperties = defaultEventProperties;
        }

        /// <summary>
        /// Default entry point: Production environment, no default event properties, and whatever
        /// policy ResiliencePolicyProvider.GetSharedAppSyncPolicy returns.
        /// </summary>
        public TeamApi(
            ILogger logger,
            AuthEnvironment env = AuthEnvironment.Production,
            string defaultEventProperties = null
        )
            : this(
                logger,
                env,
                defaultEventProperties,
                ResiliencePolicyProvider.GetSharedAppSyncPolicy()
            ) { }

        #region Listers
        /// <summary>
        /// The anonymous object supplies the query variables under the name team_id, and
        /// throwOnError is forwarded unchanged to the base helper.
        /// </summary>
        public async Task<List<RmpProject>> ListProjects(TeamId teamId, bool throwOnError = false) {
            var res = await Query<ListProjectsResponse>(
                TeamSchema.Queries.ListProjects,
                new {
                    team_id = teamId
                },
                throwOnError: throwOnError
            );
            // res?. turns a missing response into a null list rather than a
            // NullReferenceException.
            return res?.Data.ListProjects;
        }

        /// <summary>
        /// Takes the same team_id variable as ListProjects but a separate document and response
        /// type; the result is still read from a field named ListProjects.
        /// </summary>
        public async Task<List<RmpProjectWithScenesDTO>> ListProjectsWithScenes(TeamId teamId) {
            var res = await Query<ListProjectsWithScenesResponse>(
                TeamSchema.Queries.ListProjectsWithScenes,
                new {
                    team_id = teamId
                }
            );
            // res is read without ?. here, so this method relies on Query handing back a response
            // object.
            return res.Data.ListProjects;
        }

        /// <summary>
        /// Scenes are scoped per project, so both project_id and team_id go into the variables
        /// object.
        /// </summary>
        public async Task<List<RmpScene>> ListScenes(TeamId teamId, ProjectId projectId) {
            var res = await Query<ListScenesResponse>(
                TeamSchema.Queries.ListScenes,
                new {
                    project_id = projectId,
                    team_id = teamId
                }
            );
            return res.Data.ListScenes;
        }

        /// <summary>
        /// Scoped by project and scene only; no team id is sent, unlike ListTeamAssets below, which
        /// is scoped by team alone.
        /// </summary>
        public async Task<List<RmpAsset>> ListAssets(ProjectId projectId, SceneId sceneId, bool throwOnError = false) {
            var res = await Query<ListAssetsResponse>(
                TeamSchema.Queries.ListAssets,
                new {
                    project_id = projectId,
                    scene_id = sceneId
                },
                throwOnError: throwOnError
            );

            return res?.Data.ListAssets;
        }

        /// <summary>
        /// No throwOnError is passed, so the base helper's default applies.
        /// </summary>
        public async Task<List<RmpAsset>> ListTeamAssets(TeamId teamId) {
            var res = await Query<ListTeamAssetsResponse>(
                TeamSchema.Queries.ListTeamAssets,
                new {
                    team_id = teamId
                }
            );
            return res.Data.ListTeamAssets;
        }

        /// <summary>
        /// Sample scenes take no id at all, so the only argument beyond the document is a one-day
        /// cache_TTL.
        /// </summary>
        public async Task<List<RmpScene>> ListSampleScenes() {
            var res = await Query<ListSampleScenesResponse>(
                TeamSchema.Queries.ListSampleScenes,
                cache_TTL: TimeSpan.FromDays(1)
            );
            return res.Data.ListSampleScenes;
        }

        /// <summary>
        /// Uses the same project and scene scoping as ListAssets, returning groups instead of
        /// individual assets.
        /// </summary>
        public async Task<List<RmpAssetGroup>> ListAssetGroups(ProjectId projectId, SceneId sceneId, bool throwOnError = false) {
            var res = await Query<ListAssetGroupsResponse>(
                TeamSchema.Queries.ListAssetGroups,
                new {
                    project_id = projectId,
                    scene_id = sceneId
                },
                throwOnError: throwOnError
            );
            return res?.Data.ListAssetGroups;
        }

        /// <summary>
        /// Returns the URL as a plain string; GetAssetUrlV2 below takes the same input type but
        /// returns an RmpTempAssetUrl object.
        /// </summary>
        public async Task<string> GetAssetUrl(RmpAssetUrlInput input, bool throwOnError = false) {
            var res = await Query<GetAssetUrlResponse>(
                TeamSchema.Queries.GetAssetUrl,
                new {
                    input
                },
                throwOnError: throwOnError
            );
            return res?.Data.GetAssetUrl;
        }

        /// <summary>
        /// Unlike most methods here, throwOnError defaults to true, so callers must opt out
        /// explicitly.
        /// </summary>
        public async Task<RmpTempAssetUrl> GetAssetUrlV2(RmpAssetUrlInput input, bool throwOnError = true) {
            var res = await Query<GetAssetUrlV2Response>(
                TeamSchema.Queries.GetAssetUrlV2,
                new {
                    input
                },
                throwOnError: throwOnError
            );
            return res?.Data.GetAssetUrlV2;
        }

        /// <summary>
        /// The whole RmpPromoTileInput travels as one variable named input; no throwOnError is
        /// passed, so the base default applies.
        /// </summary>
        public async Task<List<RmpPromoTile>> ListPromoTiles(RmpPromoTileInput input) {
            var res = await Query<ListPromoTilesResponse>(
                TeamSchema.Queries.ListPromoTiles,
                new {
                    input
                }
            );
            return res?.Data.ListPromoTiles;
        }

        /// <summary>
        /// throwOnError is fixed to false, so callers cannot ask this call to throw; res?. then
        /// covers a missing response.
        /// </summary>
        public async Task<List<RmpTeamUsersLastSeen>> ListTeamUsersLastSeen(TeamId teamId) {
            var res = await Query<ListTeamUsersLastSeenResponse>(
                TeamSchema.Queries.listTeamUsersLastSeen,
                new {
                    team_id = teamId
                },
                throwOnError: false
            );
            return res?.Data.ListTeamUsersLastSeen;
        }

        /// <summary>
        /// Returns the single team avatar object; GetTeamAvatars further down returns a list of
        /// user avatars instead.
        /// </summary>
        public async Task<RmpTeamAvatar> GetTeamAvatar(TeamId teamId) {
            var res = await Query<GetTeamAvatarResponse>(
                TeamSchema.Queries.getTeamAvatar,
                new {
                    team_id = teamId
                },
                throwOnError: false
            );
            return res?.Data.GetTeamAvatar;
        }

        /// <summary>
        /// Cached for one day like ListSampleScenes, and res is read without ?., so a response
        /// object is expected.
        /// </summary>
        public async Task<RmpTeamAssetCount> GetTeamAssetsCount(TeamId teamId) {
            var res = await Query<RmpTeamAssetCountResponse>(
                TeamSchema.Queries.GetTeamAssetsCount,
                new {
                    team_id = teamId
                },
                cache_TTL: TimeSpan.FromDays(1)
            );
            return res.Data.GetTeamAssetsCount;
        }
        #endregion Listers

        #region Lists on Environment
        /// <summary>
        /// This overload sends only team_id and asks for a one-hour cache_TTL, so presets of every
        /// type come back together.
        /// </summary>
        public async Task<List<RmpPreset>> ListPresets(TeamId teamId, bool throwOnError = false) {
            var res = await Query<ListTeamPresetsResponse>(
                TeamSchema.Queries.ListTeamPresets,
                new {
                    team_id = teamId
                },
                cache_TTL: TimeSpan.FromHours(1),
                throwOnError: throwOnError
            );

            return res?.Data.ListTeamPresets;
        }

        /// <summary>
        /// preset_type is sent as its enum member name, so a member named Light would go out as
        /// "Light"; no cache_TTL is given here, unlike the overload above.
        /// </summary>
        public async Task<List<RmpPreset>> ListPresets(RmpPresetType preset_type, TeamId teamId) {
            var res = await Query<ListTeamPresetsResponse>(
                TeamSchema.Queries.ListTeamPresets,
                new {
                    preset_type = preset_type.ToString(),
                    team_id = teamId
                },
                throwOnError: false
            );
            return res?.Data.ListTeamPresets;
        }


        /// <summary>
        /// Scoped by scene and team; throwOnError is the caller's choice, whereas ListTeamTextures
        /// below fixes it to false.
        /// </summary>
        public async Task<List<RmpTexture>> ListSceneTextures(TeamId teamId, SceneId sceneId, bool throwOnError = false) {
            var res = await Query<ListSceneTexturesResponse>(
                TeamSchema.Queries.ListSceneTextures,
                new {
                    scene_id = sceneId,
                    team_id = teamId
                },
                throwOnError: throwOnError
            );
            return res?.Data.ListSceneTextures;
        }

        public async Task<List<RmpTexture>> ListTeamTextures(TeamId teamId) {
            var res = await Query<ListTeamTexturesResponse>(
                TeamSchema.Queries.ListTeamTextures,
                new {
                    team_id = teamId
                },
                throwOnError: false
            );
            return res?.Data.ListTeamTextures;
        }

        /// <summary>
        /// Returns a list of RmpTextureUrl entries for one RmpTextureUrlInput, passed through as
        /// the variable named input.
        /// </summary>
        public async Task<List<RmpTextureUrl>> GetTextureUploadUrls(RmpTextureUrlInput input, bool throwOnError = false) {
            var res = await Query<GetTextureUploadUrlsResponse>(
                TeamSchema.Queries.GetTextureUploadUrls,
                new {
                    input
                },
                throwOnError: throwOnError
            );
            return res?.Data.GetTextureUploadUrls;
        }
        #endregion


        /// <summary>
        /// Sends no variables, so no id from this call selects the avatar.
        /// </summary>
        public async Task<RmpUserAvatar> GetUserAvatar() {
            var res = await Query<GetUserAvatarResponse>(TeamSchema.Queries.GetUserAvatar, throwOnError: false);
            return res?.Data.GetUserAvatar;
        }

        /// <summary>
        /// Returns the team's user avatars as a list of RmpUserAvatar, the same element type
        /// GetUserAvatar returns singly.
        /// </summary>
        public async Task<List<RmpUserAvatar>> GetTeamAvatars(TeamId teamId) {
            var res = await Query<GetTeamAvatarsResponse>(
                TeamSchema.Queries.getTeamAvatars,
                new {
                    team_id = teamId
                },
                disable_cache: true,
                cache_TTL: TimeSpan.FromDays(7)
            );
            return res?.Data.GetTeamAvatars;
        }

        /// <summary>
        /// input = input produces the same variable named input as the shorthand new { input } used
        /// elsewhere.
        /// </summary>
        public async Task<string> GetSignedUploadUrlAssetChanges(RmpGetUploadUrlAssetChangesInput input) {
            var res = await Query<GetSignedUploadUrlAssetChangesResponse>(
                TeamSchema.Queries.GetSignedUploadUrlAssetChanges,
                new {
                    input = input
                }
            );
            return res?.Data.GetSignedUploadUrlAssetChanges;
        }

        /// <summary>
        /// Returns the same RmpAssetChanges type that SyncSceneAssetChanges returns.
        /// </summary>
        public async Task<RmpAssetChanges> LoadSceneAssetChanges(RmpLoadAssetChangesInput input) {
            var res = await Query<LoadSceneAssetChangesResponse>(
                TeamSchema.Queries.LoadSceneAssetChanges,
                new {
                    input = input
                }
            );
            return res?.Data.LoadSceneAssetChanges;
        }

        #region Creators

        /// <summary>
        /// The blank check mutates the caller's input object, so after this call it holds the
        /// default string; IsNullOrWhiteSpace treats null, "" and "   " alike.
        /// </summary>
        public async Task<RmpProject> CreateProject(RmpCreateProject input, bool throwOnError = false) {
            if (string.IsNullOrWhiteSpace(input.event_properties)) {
                input.event_properties = _defaultEventProperties;
            }
            var res = await Mutation<CreateProjectResponse>(
                TeamSchema.Mutations.CreateProject,
                new {
                    input
                },
                throwOnError: throwOnError
            );
            return res?.Data.CreateProject;
        }

        /// <summary>
        /// Unlike CreateProject and DeleteProject, no event_properties default is applied here.
        /// </summary>
        public async Task<RmpProject> UpdateProject(RmpProjectInput input, bool throwOnError = false) {
            var res = await Mutation<UpdateProjectResponse>(
                TeamSchema.Mutations.UpdateProject,
                new {
                    input
                },
                throwOnError: throwOnError
            );
            return res?.Data.UpdateProject;
        }

        /// <summary>
        /// Same event_properties defaulting as CreateProject, written into the caller's input
        /// before the mutation goes out.
        /// </summary>
        public async Task<RmpProject> DeleteProject(RmpProjectInput input, bool throwOnError = false) {
            if (string.IsNullOrWhiteSpace(input.event_properties)) {
                input.event_properties = _defaultEventProperties;
            }
            var res = await Mutation<DeleteProjectResponse>(
                TeamSchema.Mutations.DeleteProject,
                new {
                    input
                },
                throwOnError: throwOnError
            );
            return res?.Data.DeleteProject;
        }

        /// <summary>
        /// Missing targets fall back to the source ids, so a copy with no target lands in the same
        /// team and project; both checks run before any request is sent.
        /// </summary>
        public async Task<RmpScene> CopyScene(RmpCopySceneInput input, bool throwOnError = false) {
            // Example: target_team_id null and team_id "t1" sets target_team_id to "t1"; with both
            // null the call throws before the project check runs.
            if (input.target_team_id == null)
            {
                // nameof(input.team_id) yields just "team_id" as the parameter name in the
                // exception.
                if (input.team_id == null) { throw new ArgumentNullException(nameof(input.team_id)); }
                input.target_team_id = input.team_id;
            }
            // The project fallback is independent of the team one, so a caller can set only
            // target_team_id and still inherit project_id.
            if (input.target_project_id == null)
            {
                if (input.project_id == null) { throw new ArgumentNullException(nameof(input.project_id)); }
                input.target_project_id = input.project_id;
            }

            var res = await Mutation<CopySceneResponse>(
                TeamSchema.Mutations.CopyScene,
                new
                {
                    input
                },
                throwOnError: throwOnError
            );
            return res?.Data.CopyScene;
        }

        /// <summary>
        /// Same defaulting rule as the project mutations: a blank event_properties on the caller's
        /// input is overwritten.
        /// </summary>
        public async Task<RmpScene> CreateScene(RmpCreateScene input, bool throwOnError = false) {
            if (string.IsNullOrWhiteSpace(input.event_properties)) {
                input.event_properties = _defaultEventProperties;
            }
            var res = await Mutation<CreateSceneResponse>(
                TeamSchema.Mutations.CreateScene,
                new
                {
                    input
                },
                throwOnError: throwOnError
            );
            return res?.Data.CreateScene;
        }

        /// <summary>
        /// No event_properties defaulting, matching UpdateProject.
        /// </summary>
        public async Task<RmpScene> UpdateScene(RmpSceneInput input, bool throwOnError = false) {
            var res = await Mutation<UpdateSceneResponse>(
                TeamSchema.Mutations.UpdateScene,
                new {
                    input
                },
                throwOnError: throwOnError
            );
            return res?.Data.UpdateScene;
        }

        public async Task<RmpScene> DeleteScene(RmpSceneInput input, bool throwOnError = false) {
            if (string.IsNullOrWhiteSpace(input.event_properties)) {
                input.event_properties = _defaultEventProperties;
            }
            var res = await Mutation<DeleteSceneResponse>(
                TeamSchema.Mutations.DeleteScene,
                new {
                    input
                },
                throwOnError: throwOnError
            );
            return res?.Data.DeleteScene;
        }

        /// <summary>
        /// After defaulting event_properties, the mutation is chosen by project_id: a set
        /// project_id creates a project asset, a null one creates a team-level asset.
        /// </summary>
        public async Task<RmpAsset> CreateAsset(RmpCreateAsset input, bool throwOnError = false) {
            if (string.IsNullOrWhiteSpace(input.event_properties)) {
                input.event_properties = _defaultEventProperties;
            }

            // Both branches send the same input object; only the document and the response field
            // read differ.
            if(input.project_id != null) 
            {
                var res = await Mutation<CreateAssetResponse>(
                    TeamSchema.Mutations.CreateAsset,
                    new
                    {
                        input
                    },
                    throwOnError: throwOnError
                );
                return res?.Data.CreateAsset;
            }
            else
            {
                var res = await Mutation<CreateTeamAssetResponse>(
                    TeamSchema.Mutations.CreateTeamAsset,
                    new
                    {
                        input
                    },
                    throwOnError: throwOnError
                );
                return res?.Data.CreateTeamAsset;
            }
        }

        /// <summary>
        /// throwOnError is fixed to true here and for the other asset-group mutations, so callers
        /// cannot turn it off.
        /// </summary>
        public async Task<RmpAssetGroup> CreateAssetGroup(RmpAssetGroupInput input) {
            var res = await Mutation<CreateAssetGroupResponse>(
                TeamSchema.Mutations.CreateAssetGroup,
                new {
                    input
                },
                throwOnError: true
            );
            return res?.Data.CreateAssetGroup;
        }

        /// <summary>
        /// Routes on scene_id, not project_id as CreateAsset does: with a scene_id the scene-level
        /// update is sent, otherwise the team-level one.
        /// </summary>
        public async Task<RmpAsset> UpdateAsset(RmpAssetInput input, bool throwOnError = false) {
            if(input.scene_id != null)
            {
                var res = await Mutation<UpdateAssetResponse>(
                    TeamSchema.Mutations.UpdateAsset,
                    new
                    {
                        input
                    },
                    throwOnError: throwOnError
                );
                return res?.Data.UpdateAsset;
            }
            else
            {
                var res = await Mutation<UpdateTeamAssetResponse>(
                    TeamSchema.Mutations.UpdateTeamAsset,
                    new
                    {
                        input
                    },
                    throwOnError: throwOnError
                );
                return res?.Data.UpdateTeamAsset;
            }
        }

        /// <summary>
        /// res is read without ?., and throwOnError is fixed to true.
        /// </summary>
        public async Task<RmpAssetGroup> UpdateAssetGroup(RmpAssetGroupInput input) {
            var res = await Mutation<UpdateAssetGroupResponse>(
                TeamSchema.Mutations.UpdateAssetGroup,
                new {
                    input
                },
                throwOnError: true
            );
            return res.Data.UpdateAssetGroup;
        }

        /// <summary>
        /// Defaults event_properties first, then routes on scene_id like UpdateAsset: scene-level
        /// delete when set, team-level delete when null.
        /// </summary>
        public async Task<RmpAsset> DeleteAsset(RmpAssetInput input, bool throwOnError = false) {
            if (string.IsNullOrWhiteSpace(input.event_properties)) {
                input.event_properties = _defaultEventProperties;
            }

            if(input.scene_id != null)
            {
                var res = await Mutation<DeleteAssetResponse>(
                    TeamSchema.Mutations.DeleteAsset,
                    new
                    {
                        input
                    },
                    throwOnError: throwOnError
                );
                return res?.Data.DeleteAsset;
            }
            else
            {
                var res = await Mutation<DeleteTeamAssetResponse>(
                    TeamSchema.Mutations.DeleteTeamAsset,
                    new
                    {
                        input
                    },
                    throwOnError: throwOnError
                );
                return res?.Data.DeleteTeamAsset;
            }
        }

        /// <summary>
        /// Fixed throwOnError true and a direct res.Data read, like UpdateAssetGroup.
        /// </summary>
        public async Task<RmpAssetGroup> DeleteAssetGroup(RmpAssetGroupInput input) {
            var res = await Mutation<DeleteAssetGroupResponse>(
                TeamSchema.Mutations.DeleteAssetGroup,
                new {
                    input
                },
                throwOnError: true
            );
            return res.Data.DeleteAssetGroup;
        }

        /// <summary>
        /// throwOnError is fixed to true; DeleteTexture below fixes it to false, while
        /// UpdateTexture also uses true.
        /// </summary>
        public async Task<RmpTexture> CreateTextureV2(RmpTextureInput input) {
            var res = await Mutation<CreateTextureV2Response>(
                TeamSchema.Mutations.CreateTextureV2,
                new {
                    input
                },
                throwOnError: true
            );
            return res?.Data.CreateTextureV2;
        }

        public async Task<RmpTexture> DeleteTexture(RmpTextureInput input) {
            var res = await Mutation<DeleteTextureResponse>(
                TeamSchema.Mutations.DeleteTexture,
                new {
                    input
                },
                throwOnError: false
            );
            return res?.Data.DeleteTexture;
        }

        public async Task<RmpTexture> UpdateTexture(RmpTextureInput input) {
            var res = await Mutation<UpdateTextureResponse>(
                 TeamSchema.Mutations.UpdateTexture,
                 new {
                     input
                 },
                 throwOnError: true
            );
            return res?.Data.UpdateTexture;
        }

        /// <summary>
        /// The string is sent as a variable named base64_string exactly as given; this method
        /// neither encodes nor checks it.
        /// </summary>
        public async Task<RmpUserAvatar> UploadUserAvatar(string base64_string) {
            var res = await Mutation<UploadUserAvatarResponse>(
                TeamSchema.Mutations.UploadUserAvatar,
                new {
                    base64_string
                },
                throwOnError: false
            );
            return res?.Data.UploadUserAvatar;
        }

        #endregion Creators

        /// <summary>
        /// Applies the event_properties default to the caller's input; DeleteTeamUsersLastSeen
        /// below does not.
        /// </summary>
        public async Task<RmpTeamUsersLastSeen> CreateTeamUsersLastSeen(RmpTeamUsersLastSeenInput input) {
            if (string.IsNullOrWhiteSpace(input.event_properties)) {
                input.event_properties = _defaultEventProperties;
            }

            var res = await Mutation<CreateTeamUsersLastSeenResponse>(
                TeamSchema.Mutations.createTeamUsersLastSeen,
                new {
                    input
                },
                throwOnError: false
            );

            return res?.Data.CreateTeamUsersLastSeen;
        }

        /// <summary>
        /// Takes the same input type as the create call, with throwOnError fixed to false.
        /// </summary>
        public async Task<RmpTeamUsersLastSeen> DeleteTeamUsersLastSeen(RmpTeamUsersLastSeenInput input) {
            var res = await Mutation<DeleteTeamUsersLastSeenResponse>(
                TeamSchema.Mutations.deleteTeamUsersLastSeen,
                new {
                    input
                },
                throwOnError: false
            );

            return res?.Data.DeleteTeamUsersLastSeen;
        }

        /// <summary>
        /// Create and update send the whole RmpPresetInput; DeletePreset below takes the bare ids
        /// instead.
        /// </summary>
        public async Task<RmpPreset> CreatePreset(RmpPresetInput input, bool throwOnError = false) {
            var res = await Mutation<CreateTeamPresetResponse>(
                TeamSchema.Mutations.CreateTeamPreset,
                new {
                    input
                },
                throwOnError: throwOnError
            );

            return res?.Data.CreateTeamPreset;
        }

        public async Task<RmpPreset> UpdatePreset(RmpPresetInput input, bool throwOnError = false) {
            var res = await Mutation<UpdateTeamPresetResponse>(
                TeamSchema.Mutations.UpdateTeamPreset,
                new {
                    input
                },
                throwOnError: throwOnError
            );

            return res?.Data.UpdateTeamPreset;
        }

        /// <summary>
        /// presetId is a plain string sent as preset_id, alongside team_id; no input object is
        /// built.
        /// </summary>
        public async Task<RmpPreset> DeletePreset(string presetId, TeamId teamId, bool throwOnError = false) {
            var res = await Mutation<DeleteTeamPresetResponse>(
                TeamSchema.Mutations.DeleteTeamPreset,
                new {
                    preset_id = presetId,
                    team_id = teamId
                },
                throwOnError: throwOnError
            );

            return res?.Data.DeleteTeamPreset;
        }

        /// <summary>
        /// One mutation covers both scene and project thumbnails; which one is addressed is carried
        /// inside the input object.
        /// </summary>
        public async Task<RmpProjectSceneThumbnail> UploadSceneOrProjectThumbnail(RmpProjectSceneThumbnailInput input, bool throwOnError = false) {

            var res = await Mutation<UploadSceneOrProjectThumbnailResponse>(
                TeamSchema.Mutations.UploadSceneOrProjectThumbnail,
                new {
                    input
                },
                throwOnError: throwOnError
            );

            return res?.Data.UploadSceneOrProjectThumbnail;
        }

        /// <summary>
        /// throwOnError is fixed to true, so failures are left to the base helper's throwing path.
        /// </summary>
        public async Task<RmpAssetChanges> SyncSceneAssetChanges(RmpSyncAssetChangesInput input) {
            var res = await Mutation<SyncSceneAssetChangesResponse>(
                TeamSchema.Mutations.SyncSceneAssetChanges,
                new {
                    input
                },
                throwOnError: true
            );
            return res?.Data.SyncSceneAssetChanges;
        }

        /// <summary>
        /// res is read without ?., and throwOnError is fixed to true.
        /// </summary>
        public async Task<RmpCopySampleAssetsResult> CopySampleAssetsToNewScene(RmpCopySampleAssetsInput input) {
            var res = await Mutation<CopySampleAssetsToNewSceneResponse>(
                TeamSchema.Mutations.CopySampleAssetsToNewScene,
                new {
                    input
                },
                throwOnError: true
            );
            return res.Data.CopySampleAssetsToNewScene;
        }

        /// <summary>
        /// Takes the same RmpCreateAsset as CreateAsset but neither routes on project_id nor fills
        /// event_properties; it always sends CreateAssetV2.
        /// </summary>
        public async Task<RmpAsset> CreateAssetV2(RmpCreateAsset input) {
            var res = await Mutation<CreateAssetV2Response>(
                TeamSchema.Mutations.CreateAssetV2,
                new {
                    input
                },
                throwOnError: true
            );
            return res?.Data.CreateAssetV2;
        }

        /// <summary>
        /// Uses the V2 input type RmpAssetGroupInputV2, with throwOnError fixed to true.
        /// </summary>
        public async Task<RmpAssetGroup> CreateAssetGroupV2(RmpAssetGroupInputV2 input) {
            var res = await Mutation<CreateAssetGroupV2Response>(
                TeamSchema.Mutations.CreateAssetGroupV2,
                new {
                    input
                },
                throwOnError: true
            );
            return res?.Data.CreateAssetGroupV2;
        }

        #region Subscriptions

        /// <summary>
        /// TeamEvents handler
        /// </summary>
        public Task<bool> SubscribeToProjectEvents(TeamId teamId, Action<RmpProject> handler) {
            // The Task<bool> from the base Subscribe is returned as is, without awaiting; the
            // subscription text is built from teamId.
            return Subscribe<OnProjectEventResponse>(
                TeamSchema.Subscriptions.OnProjectEvent(teamId),
                (response) => {
                    // The wrapper unwraps the OnProjectEvent field so the caller's handler
                    // receives only the RmpProject payload.
                    handler(response.Data.OnProjectEvent);
                }
            );
        }

        public Task<bool> SubscribeToInvalidEvents(TeamId teamId, Action<RmpProject> handler) {
            // Starts from the project-event subscription text for this team and rewrites it, so
            // both subscriptions share the same shape and team variable.
            var typenameOverride = TeamSchema.Subscriptions.OnProjectEvent(teamId);
            // string.Replace is ordinal and case-sensitive and replaces every occurrence, so only
            // exact "onProjectEvent" text is renamed.
            typenameOverride = typenameOverride.Replace("onProjectEvent", "onInvalidEvent");
            return Subscribe<OnProjectEventResponse>(
                typenameOverride,
                (response) => {
                    // The response is still parsed as OnProjectEventResponse and read from
                    // OnProjectEvent, so the handler gets an RmpProject.
                    handler(response.Data.OnProjectEvent);
                }
            );
        }

        /// <summary>
        /// Rebuilds the same subscription text SubscribeToProjectEvents built, so the same teamId
        /// must be passed to match it.
        /// </summary>
        public void UnsubscribeToProjectEvents(TeamId teamId) {
            Unsubscribe(
                TeamSchema.Subscriptions.OnProjectEvent(teamId)
            );
        }

        /// <summary>
        /// SceneEvents Handler. Pass teamId, and optional projectId. Passing projectId will target a project specific channel
        /// </summary>
        public Task<bool> SubscribeToSceneEvents(TeamId teamId, Action<RmpScene> handler) {
            // Passes a null projectId, selecting the team-wide scene subscription.
            return SubscribeToSceneEvents(teamId, null, handler);
        }


        /// <summary>
        /// SceneEvents Handler. Pass teamId, and optional projectId. Passing projectId will target a project specific channel
        /// </summary>
        public Task<bool> SubscribeToSceneEvents(TeamId teamId, ProjectId projectId, Action<RmpScene> handler) {
            // The text from OnSceneEvent(teamId, projectId) identifies the subscription; the
            // handler receives only the RmpScene payload.
            return Subscribe<OnSceneEventResponse>(
                TeamSchema.Subscriptions.OnSceneEvent(teamId, projectId),
                (response) => {
                    handler(response.Data.OnSceneEvent);
                }
            );
        }

        /// <summary>
        /// Unsubscribe from scene events. Pass teamId, and optional projectId. 
        /// </summary>
        public void UnsubscribeToSceneEvents(TeamId teamId, ProjectId projectId = null) {
            // The projectId default of null matches the two-argument subscribe overload, so pass
            // the same projectId that was subscribed with.
            Unsubscribe(
                TeamSchema.Subscriptions.OnSceneEvent(teamId, projectId)
            );
        }

        /// <summary>
        /// Asset Events Handler
        /// </summary>        
        public Task<bool> SubscribeToAssetEvents(TeamId teamId, Action<RmpAsset> handler) {
            // Team-wide asset events; the handler gets the unwrapped OnAssetEvent payload.
            return Subscribe<OnAssetEventResponse>(
                TeamSchema.Subscriptions.OnAssetEvent(teamId),
                (response) => {
                    handler(response.Data.OnAssetEvent);
                }
            );
        }

        /// <summary>
        /// Unsubscribe to asset events. Pass teamId.
        /// </summary>
        public void UnsubscribeToAssetEvents(TeamId teamId) {
            // Must receive the same teamId as SubscribeToAssetEvents so the rebuilt text matches.
            Unsubscribe(
                TeamSchema.Subscriptions.OnAssetEvent(teamId)
            );
        }

        /// <summary>
        /// Unsubscribe from scene level asset events. 
        /// </summary>
        public void UnsubscribeToSceneAssetEvents(SceneId sceneId) {
            // Scene-level asset subscriptions are keyed by sceneId alone, with no team id.
            Unsubscribe(TeamSchema.Subscriptions.OnSceneAssetEvent(sceneId));
        }

        /// <summary>
        /// Scene Asset Events Handler. Pass sceneId to subscribe.
        /// </summary>        
        public Task<bool> SubscribeToSceneAssetEvents(SceneId sceneId, Action<RmpAsset> handler) {
            // Pairs with UnsubscribeToSceneAssetEvents above through the text built by
            // OnSceneAssetEvent(sceneId).
            return Subscribe<OnSceneAssetEventResponse>(
                TeamSchema.Subscriptions.OnSceneAssetEvent(sceneId),
                (response) => {
                    handler(response.Data.OnSceneAssetEvent);
                }
            );
        }

        #endregion

        #region public utilities

        /// <summary>
        /// The placeholder path is appended to the CDN base for AuthEnvironment.Development, not to
        /// a base built from _env.
        /// </summary>
        public string GetPlaceholderThumbnailURLForAsset() {
            var url = JalvorixUrls.GetTeamCdnUrl(AuthEnvironment.Development) + $"/thumbnail/placeholder.jpg";
            // UriBuilder parses and re-serialises the string, so a base given without a scheme
            // would be read as http.
            return new UriBuilder(url).ToString();
        }

        /// <summary>
        /// teamId and assetId are interpolated through their ToString, giving
        /// {cdn}/thumbnail/{teamId}/{assetId}.jpg for the configured environment.
        /// </summary>
        public string GetThumbnailURLForAsset(TeamId teamId, AssetId assetId) {
            var url = $"{JalvorixUrls.GetTeamCdnUrl(_env)}/thumbnail/{teamId}/{assetId}.jpg";
            return new UriBuilder(url).ToString();
        }

        /// <summary>
        /// Same layout as the thumbnail URL but under /preview with an .asset extension.
        /// </summary>
        public string GetPreviewURLForAsset(TeamId teamId, AssetId assetId) {
            var url = $"{JalvorixUrls.GetTeamCdnUrl(_env)}/preview/{teamId}/{assetId}.asset";
            return new UriBuilder(url).ToString();
        }

        /// <summary>
        /// The path puts the asset id before the texture id and adds no file extension.
        /// </summary>
        public string GetTextureURLForAsset(string textureId, AssetId assetId) {
            var url = $"{JalvorixUrls.GetTeamCdnUrl(_env)}/texture/{assetId}/{textureId}";
            return new UriBuilder(url).ToString();
        }

        /// <summary>
        /// thumb_last_modified becomes the file name, so 1700 gives
        /// .../thumbnail/project/{projectId}/1700.jpg and a new value yields a distinct URL.
        /// </summary>
        public string GetThumbnailURLForProject(ProjectId projectId, int thumb_last_modified) {
            var url = JalvorixUrls.GetTeamCdnUrl(_env) + $"/thumbnail/project/" + $"{projectId}/{thumb_last_modified}.jpg";
            return new UriBuilder(url).ToString();
        }

        /// <summary>
        /// Scene thumbnails use only the scene id in the path, with no extension and no version
        /// number.
        /// </summary>
        public string GetThumbnailURLForScene(SceneId sceneId) {
            var url = $"{JalvorixUrls.GetTeamCdnUrl(_env)}" + $"/thumbnail/scene/{sceneId}";
            return new UriBuilder(url).ToString();
        }

        #endregion
    }
}
