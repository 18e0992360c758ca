/*
 * Holds the GraphQL operation text a client sends for projects, scenes, assets, asset groups,
 * presets, textures, avatars, promo tiles and upload URLs. Private field-list constants describe
 * selection sets. Queries and Mutations hold complete operation strings; some are built from those
 * constants by interpolation when the type is initialized, and others repeat the same lists
 * inline. Subscriptions builds its text on each call and places the given ids as quoted literals,
 * with no variables. Callers supply the variables, mostly $input or $team_id, and read back only
 * the fields each string selects.
 */
using GarmeDor.models.ValueObjects;
using System;

namespace GarmeDor.schemas
{
    /// <summary>
    /// Declared without an access modifier, so it is internal to its assembly. It has no instance
    /// state and serves only as a container for the private constants and the three nested static
    /// classes.
    /// </summary>
    class TeamSchema
    {
        /// <summary>
        /// Selection set for a project record. The same nine names are written inline in
        /// ListProjects, ListProjectsWithScenes, CreateProject, UpdateProject, DeleteProject and
        /// OnProjectEvent, so editing this constant alone does not change any of those strings.
        /// </summary>
        private const string PROJECT_FIELDS = @"
                        project_id
                        team_id
                        name
                        last_modified
                        created_by
                        created_at
                        operation
                        thumbnail_last_modified
                        is_deleted";



        /// <summary>
        /// Scene selection set: the project-style fields plus scene_id and three source_ fields.
        /// Identical text is repeated inline in ListScenes, ListSampleScenes, the nested scenes
        /// block of ListProjectsWithScenes, the four scene mutations and both branches of
        /// OnSceneEvent. A change must be made in each of those places.
        /// </summary>
        private const string SCENE_FIELDS = @"
                        team_id
                        project_id
                        scene_id
                        source_team_id
                        source_project_id
                        source_scene_id
                        name
                        last_modified
                        created_by
                        created_at
                        operation
                        thumbnail_last_modified
                        is_deleted";


        /// <summary>
        /// Full asset selection of 28 fields. It is written out inline, not interpolated, in
        /// ListAssets, ListTeamAssets, the create/update/delete asset and team-asset mutations,
        /// CreateAssetV2, OnSceneAssetEvent and OnAssetEvent.
        /// </summary>
        private const string ASSET_FIELDS = @"
                        team_id
                        asset_id
                        scene_id
                        project_id
                        asset_reference
                        scene_asset_reference
                        name
                        asset_type
                        asset_subtype
                        clip_subtype
                        last_modified
                        created_at
                        created_by
                        file_last_modified
                        thumb_size_jpg
                        thumb_size_png
                        thumb_size_entities
                        fbx_size
                        operation
                        folder_path
                        folder_id
                        take_metadata
                        is_deleted
                        server_sync_ts
                        temp_id
                        expired_at
                        org_created_at
                        source_type";


        /// <summary>
        /// Asset group selection. It returns both the raw asset_ids and a nested assets object
        /// list. The nested list has 20 of the 28 full asset fields: it leaves out asset_reference,
        /// scene_asset_reference, thumb_size_entities, fbx_size, operation, expired_at,
        /// org_created_at and source_type. Group responses therefore never fill those eight values
        /// on their assets.
        /// </summary>
        private const string ASSET_GROUP_FIELDS = @"
            group_id
            scene_id
            project_id
            team_id
            name
            asset_ids
            created_by
            created_at
            last_modified
            operation
            is_deleted
            assets
            {
                team_id
                asset_id
                scene_id
                project_id
                name
                asset_type
                asset_subtype
                clip_subtype
                last_modified
                created_at
                created_by
                file_last_modified
                thumb_size_jpg
                thumb_size_png
                folder_path
                folder_id
                take_metadata
                is_deleted
                server_sync_ts
                temp_id
            }";


        /// <summary>
        /// Change-log selection. The top level carries scene_id, asset_id, last_server_ts and
        /// changes_s3_url. change_list is a nested list whose entries carry their own id, index,
        /// client and server timestamps and a property_path/property_data pair. It is interpolated
        /// into LoadSceneAssetChanges and written inline in SyncSceneAssetChanges.
        /// </summary>
        private const string ASSET_CHANGE_FIELDS = @"
            scene_id
            asset_id
            last_server_ts
            change_list {
                scene_id
                asset_id
                id
                index
                client_ts
                server_ts
                created_by
                property_path
                property_data
            }
            changes_s3_url";

        /// <summary>
        /// Two-field avatar selection. It is interpolated into GetUserAvatar, getTeamAvatars and
        /// UploadUserAvatar, so a field added here reaches all three.
        /// </summary>
        private const string USER_AVATAR_FIELDS = @"
            user_id
            image_url";

        /// <summary>
        /// Interpolated into listTeamUsersLastSeen, createTeamUsersLastSeen and
        /// deleteTeamUsersLastSeen. The query and both mutations read the same three fields back.
        /// </summary>
        private const string TEAM_USERS_LAST_SEEN_FIELDS = @"
            team_id
            user_id
            last_seen";

        /// <summary>
        /// Only getTeamAvatar interpolates this list.
        /// </summary>
        private const string TEAM_AVATAR_FIELDS = @"
            team_id
            image_url";

        /// <summary>
        /// Only GetTeamAssetsCount interpolates this list. The result is one team_id with its
        /// asset_count.
        /// </summary>
        private const string TEAM_ASSET_COUNT_FIELDS = @"
            team_id
            asset_count";

        /// <summary>
        /// Interpolated into ListTeamPresets. CreateTeamPreset, UpdateTeamPreset and
        /// DeleteTeamPreset carry the same eleven names written inline.
        /// </summary>
        private const string PRESET_FIELDS = @"
            preset_id
            team_id
            user_id
            name
            preset_type
            preset_data
            last_modified
            created_at
            created_by
            is_deleted
            operation";

        /// <summary>
        /// Interpolated into ListSceneTextures and ListTeamTextures. The texture mutations repeat
        /// the thirteen names inline, including md5 and file_size.
        /// </summary>
        private const string TEXTURE_FIELDS = @"
            team_id
            project_id
            scene_id
            asset_id
            texture_id
            name
            created_by
            md5
            created_at
            file_last_modified
            file_size
            is_deleted
            last_modified";

        /// <summary>
        /// The same three names are written inline in UploadSceneOrProjectThumbnail rather than
        /// taken from this constant.
        /// </summary>
        private const string UPLOAD_PROJECT_OR_SCENE_THUMB_FIELDS = @"
            project_id
            scene_id
            thumb_url
        ";

        /// <summary>
        /// Result of CopySampleAssetsToNewScene: three nested objects (destination project,
        /// destination scene and the sample scene copied). Each has seven fields and lacks
        /// operation and is_deleted. The two scene objects also lack the source_ fields, so those
        /// values stay unset when this result is read.
        /// </summary>
        private const string COPY_SAMPLE_ASSETS_RESULT_FIELDS = @"
             destination_project {
                project_id
                name
                team_id
                created_at
                created_by
                last_modified
                thumbnail_last_modified
              }
              destination_scene {
                team_id
                scene_id
                name
                project_id
                created_at
                created_by
                last_modified
                thumbnail_last_modified
              }
              sample_scene_to_copy {
                team_id
                scene_id
                name
                project_id
                created_at
                created_by
                last_modified
                thumbnail_last_modified
              }
        ";

        /// <summary>
        /// Interpolated into GetAssetUrlV2. Besides temp_id and a single temp_asset_url, it selects
        /// multipart_key, multipart_upload_id and multipart_urls. A caller can therefore get either
        /// one URL or a set of multipart part URLs from the same response.
        /// </summary>
        private const string TEMP_ASSET_URL_FIELDS = @"
            temp_id
	        temp_asset_url
            multipart_key
            multipart_upload_id
            multipart_urls
        ";

        /// <summary>
        /// Promo tile fields use PascalCase apart from id. GraphQL field names are case-sensitive,
        /// so these must match the server schema exactly. ListPromoTiles repeats this list inline.
        /// </summary>
        private const string PROMO_TILE_FIELDS = @"
            id
            Name
            Title
            Category
            ImageUrl
            Link
            CreatedAt
            UpdatedAt
        ";

        /// <summary>
        /// Read operations. Each entry is a complete GraphQL document with its variable
        /// declarations, stored once as a static readonly string. The interpolated entries are
        /// therefore composed a single time, at type initialization, not per request.
        /// </summary>
        static public class Queries
        {
            /// <summary>
            /// $team_id is declared ID!, so a GraphQL server rejects the request if the variable is
            /// absent or null before it runs the resolver.
            /// </summary>
            public static readonly string ListProjects =
                @"query($team_id: ID!){
                      listProjects(team_id: $team_id) {
                        project_id
                        team_id
                        name
                        last_modified
                        created_by
                        created_at
                        operation
                        thumbnail_last_modified
                        is_deleted}}";

            /// <summary>
            /// Adds a nested scenes selection under each project. The three closing braces end, in
            /// order, the scenes block, listProjects and the query.
            /// </summary>
            public static readonly string ListProjectsWithScenes =
                @"query($team_id: ID!){
                      listProjects(team_id: $team_id) {
                        project_id
                        team_id
                        name
                        last_modified
                        created_by
                        created_at
                        operation
                        thumbnail_last_modified
                        is_deleted scenes {
                        team_id
                        project_id
                        scene_id
                        source_team_id
                        source_project_id
                        source_scene_id
                        name
                        last_modified
                        created_by
                        created_at
                        operation
                        thumbnail_last_modified
                        is_deleted}}}";

            /// <summary>
            /// Takes a single PromoTilesInput object. Any filtering lives inside that object, not
            /// in separate variables.
            /// </summary>
            public static readonly string ListPromoTiles =
                @"query($input: PromoTilesInput!){
                      listPromoTiles(input: $input) {
            id
            Name
            Title
            Category
            ImageUrl
            Link
            CreatedAt
            UpdatedAt
        }}";

            /// <summary>
            /// The two variable declarations have no comma between them, which GraphQL accepts
            /// because commas are optional separators there.
            /// </summary>
            public static readonly string ListScenes =
                @"query($team_id: ID! $project_id: ID!){
                      listScenes(team_id: $team_id, project_id: $project_id) {
                        team_id
                        project_id
                        scene_id
                        source_team_id
                        source_project_id
                        source_scene_id
                        name
                        last_modified
                        created_by
                        created_at
                        operation
                        thumbnail_last_modified
                        is_deleted}}";

            /// <summary>
            /// Assets are keyed by project and scene only; no team_id argument is sent. The
            /// 28-field list is the same one as in ASSET_FIELDS.
            /// </summary>
            public static readonly string ListAssets =
                @"query($project_id: ID! $scene_id: ID!){
                      listAssets(project_id: $project_id, scene_id: $scene_id) {
                        team_id
                        asset_id
                        scene_id
                        project_id
                        asset_reference
                        scene_asset_reference
                        name
                        asset_type
                        asset_subtype
                        clip_subtype
                        last_modified
                        created_at
                        created_by
                        file_last_modified
                        thumb_size_jpg
                        thumb_size_png
                        thumb_size_entities
                        fbx_size
                        operation
                        folder_path
                        folder_id
                        take_metadata
                        is_deleted
                        server_sync_ts
                        temp_id
                        expired_at
                        org_created_at
                        source_type}}";

            /// <summary>
            /// Lists a scene's groups with the shorter nested asset list described at
            /// ASSET_GROUP_FIELDS.
            /// </summary>
            public static readonly string ListAssetGroups =
                @"query($project_id: ID! $scene_id: ID!){
                      listAssetGroups(project_id: $project_id, scene_id: $scene_id) {
            group_id
            scene_id
            project_id
            team_id
            name
            asset_ids
            created_by
            created_at
            last_modified
            operation
            is_deleted
            assets
            {
                team_id
                asset_id
                scene_id
                project_id
                name
                asset_type
                asset_subtype
                clip_subtype
                last_modified
                created_at
                created_by
                file_last_modified
                thumb_size_jpg
                thumb_size_png
                folder_path
                folder_id
                take_metadata
                is_deleted
                server_sync_ts
                temp_id
            }}}";

            /// <summary>
            /// Team-wide variant of ListAssets. It takes only $team_id and selects the same full
            /// asset fields.
            /// </summary>
            public static readonly string ListTeamAssets =
                @"query($team_id: ID!){
                      listTeamAssets(team_id: $team_id) {
                        team_id
                        asset_id
                        scene_id
                        project_id
                        asset_reference
                        scene_asset_reference
                        name
                        asset_type
                        asset_subtype
                        clip_subtype
                        last_modified
                        created_at
                        created_by
                        file_last_modified
                        thumb_size_jpg
                        thumb_size_png
                        thumb_size_entities
                        fbx_size
                        operation
                        folder_path
                        folder_id
                        take_metadata
                        is_deleted
                        server_sync_ts
                        temp_id
                        expired_at
                        org_created_at
                        source_type}}";

            /// <summary>
            /// Declares no variables, so the text starts with a bare "query". Callers can send it
            /// with an empty or absent variables map.
            /// </summary>
            public static readonly string ListSampleScenes =
                @"query {
                      listSampleScenes {
                        team_id
                        project_id
                        scene_id
                        source_team_id
                        source_project_id
                        source_scene_id
                        name
                        last_modified
                        created_by
                        created_at
                        operation
                        thumbnail_last_modified
                        is_deleted}}";

            /// <summary>
            /// The field has no selection set, which GraphQL allows only for a scalar or enum
            /// result, so the response value is read directly rather than as an object.
            /// </summary>
            public static readonly string GetAssetUrl =
                @"query($input: GetAssetUrlInput!){
                      getAssetUrl(input: $input)}";

            /// <summary>
            /// Interpolated verbatim string: "{{" and "}}" emit single literal braces. For example,
            /// "{{{TEMP_ASSET_URL_FIELDS}}}}}" becomes "{", the field list, "}" closing the
            /// selection and "}" closing the query.
            /// </summary>
            public static readonly string GetAssetUrlV2 =
                @$"query($input: GetAssetUrlInput!){{
                      getAssetUrlV2(input: $input){{{TEMP_ASSET_URL_FIELDS}}}}}";

            /// <summary>
            /// Declares no variables and passes no arguments. After brace doubling the text reads
            /// "query{ getUserAvatar{" + the two avatar fields + "}  }".
            /// </summary>
            public static readonly string GetUserAvatar =
                @$"query{{
                      getUserAvatar{{{USER_AVATAR_FIELDS}}}  }}";

            /// <summary>
            /// Takes a team id but selects the user avatar fields (user_id, image_url), so each
            /// entry in the result is keyed by user.
            /// </summary>
            public static readonly string getTeamAvatars =
                @$"query($team_id: ID!){{
                      getTeamAvatars(team_id: $team_id){{{USER_AVATAR_FIELDS}}}}}";

            /// <summary>
            /// Uses the same three fields that the two last-seen mutations return, so results from
            /// the query and from the mutations can be read the same way.
            /// </summary>
            public static readonly string listTeamUsersLastSeen =
                @$"query($team_id: ID!){{
                    listTeamUsersLastSeen(team_id: $team_id){{{TEAM_USERS_LAST_SEEN_FIELDS}}}}}";

            /// <summary>
            /// Keyed by team; returns that team's id and image_url.
            /// </summary>
            public static readonly string getTeamAvatar =
                @$"query($team_id: ID!){{
                      getTeamAvatar(team_id: $team_id){{{TEAM_AVATAR_FIELDS}}}}}";

            /// <summary>
            /// The asset count comes from this dedicated query, not from counting ListTeamAssets
            /// results on the client.
            /// </summary>
            public static readonly string GetTeamAssetsCount =
                @$"query($team_id: ID!){{
                    getTeamAssetsCount(team_id: $team_id){{{TEAM_ASSET_COUNT_FIELDS}}}}}";

            /// <summary>
            /// $preset_type has no "!", so it is nullable and the caller may omit it. Here the
            /// variables are separated by a comma, unlike ListScenes; both forms are valid.
            /// </summary>
            public static readonly string ListTeamPresets =
                @$"query($team_id: ID!, $preset_type: PresetType){{
                      listTeamPresets(team_id: $team_id, preset_type: $preset_type) {{{PRESET_FIELDS}}}}}";

            /// <summary>
            /// Variables are declared scene first, then team. Because variables are sent by name,
            /// the order in the caller's variables map does not matter.
            /// </summary>
            public static readonly string ListSceneTextures =
                @$"query($scene_id: ID!, $team_id: ID!){{
                      listSceneTextures(scene_id: $scene_id, team_id: $team_id) {{{TEXTURE_FIELDS}}}}}";

            /// <summary>
            /// Same texture fields as ListSceneTextures, but scoped to the whole team.
            /// </summary>
            public static readonly string ListTeamTextures =
                @$"query($team_id: ID!){{
                      listTeamTextures(team_id: $team_id) {{{TEXTURE_FIELDS}}}}}";

            /// <summary>
            /// This is a plain verbatim string, not interpolated, so its single braces are literal.
            /// Each result entry pairs a texture_id with an upload url.
            /// </summary>
            public static readonly string GetTextureUploadUrls =
                @"query($input: GetTextureUrlsInput!){
                    getTextureUploadUrls(input: $input){texture_id url}}";

            /// <summary>
            /// Like GetAssetUrl, it has no selection set, so the result is a single scalar value
            /// rather than an object.
            /// </summary>
            public static readonly string GetSignedUploadUrlAssetChanges =
                @"query($input: GetUploadUrlAssetChangesInput!){
                      getSignedUploadUrlAssetChanges(input: $input)}";

            /// <summary>
            /// Shares ASSET_CHANGE_FIELDS with SyncSceneAssetChanges, so loaded and synced change
            /// lists have the same shape.
            /// </summary>
            public static readonly string LoadSceneAssetChanges =
                @$"query($input: LoadAssetChangesInput!){{
                      loadSceneAssetChanges(input: $input) {{{ASSET_CHANGE_FIELDS}}}}}";
        }

        /// <summary>
        /// Write operations. Most take a single $input object, and most return the full record
        /// after the change, which callers can apply locally.
        /// </summary>
        static public class Mutations
        {
            /// <summary>
            /// Creation uses CreateProjectInput, while update and delete share ProjectInput, so the
            /// two input shapes can differ.
            /// </summary>
            public static readonly string CreateProject =
                @"mutation($input: CreateProjectInput!){
                      createProject(input: $input) {
                        project_id
                        team_id
                        name
                        last_modified
                        created_by
                        created_at
                        operation
                        thumbnail_last_modified
                        is_deleted}}";

            /// <summary>
            /// Returns the full project record after the update, with the same nine fields as
            /// ListProjects.
            /// </summary>
            public static readonly string UpdateProject =
                @"mutation($input: ProjectInput!){
                      updateProject(input: $input) {
                        project_id
                        team_id
                        name
                        last_modified
                        created_by
                        created_at
                        operation
                        thumbnail_last_modified
                        is_deleted}}";

            /// <summary>
            /// Delete still returns a project record. Its is_deleted and operation fields are
            /// selected, so the caller receives them in the response.
            /// </summary>
            public static readonly string DeleteProject =
                @"mutation($input: ProjectInput!){
                      deleteProject(input: $input) {
                        project_id
                        team_id
                        name
                        last_modified
                        created_by
                        created_at
                        operation
                        thumbnail_last_modified
                        is_deleted}}";

            /// <summary>
            /// Returns the new scene. Its source_team_id, source_project_id and source_scene_id
            /// fields are selected alongside the rest.
            /// </summary>
            public static readonly string CopyScene =
                @"mutation($input: CopySceneInput!){
                      copyScene(input: $input) {
                        team_id
                        project_id
                        scene_id
                        source_team_id
                        source_project_id
                        source_scene_id
                        name
                        last_modified
                        created_by
                        created_at
                        operation
                        thumbnail_last_modified
                        is_deleted}}";

            /// <summary>
            /// Uses CreateSceneInput. UpdateScene and DeleteScene both take SceneInput instead.
            /// </summary>
            public static readonly string CreateScene =
                @"mutation($input: CreateSceneInput!){
                      createScene(input: $input) {
                        team_id
                        project_id
                        scene_id
                        source_team_id
                        source_project_id
                        source_scene_id
                        name
                        last_modified
                        created_by
                        created_at
                        operation
                        thumbnail_last_modified
                        is_deleted}}";

            /// <summary>
            /// Returns the same thirteen scene fields that ListScenes selects.
            /// </summary>
            public static readonly string UpdateScene =
                @"mutation($input: SceneInput!){
                      updateScene(input: $input) {
                        team_id
                        project_id
                        scene_id
                        source_team_id
                        source_project_id
                        source_scene_id
                        name
                        last_modified
                        created_by
                        created_at
                        operation
                        thumbnail_last_modified
                        is_deleted}}";

            /// <summary>
            /// Returns the scene record, including is_deleted and operation.
            /// </summary>
            public static readonly string DeleteScene =
                @"mutation($input: SceneInput!){
                      deleteScene(input: $input) {
                        team_id
                        project_id
                        scene_id
                        source_team_id
                        source_project_id
                        source_scene_id
                        name
                        last_modified
                        created_by
                        created_at
                        operation
                        thumbnail_last_modified
                        is_deleted}}";

            /// <summary>
            /// Takes CreateAssetInput; the same input type is also used by CreateTeamAsset and
            /// CreateAssetV2.
            /// </summary>
            public static readonly string CreateAsset =
                @"mutation($input: CreateAssetInput!){
                      createAsset(input: $input) {
                        team_id
                        asset_id
                        scene_id
                        project_id
                        asset_reference
                        scene_asset_reference
                        name
                        asset_type
                        asset_subtype
                        clip_subtype
                        last_modified
                        created_at
                        created_by
                        file_last_modified
                        thumb_size_jpg
                        thumb_size_png
                        thumb_size_entities
                        fbx_size
                        operation
                        folder_path
                        folder_id
                        take_metadata
                        is_deleted
                        server_sync_ts
                        temp_id
                        expired_at
                        org_created_at
                        source_type}}";

            /// <summary>
            /// Takes AssetGroupInput, the same type that update and delete use. It returns the
            /// group with the shortened nested asset list.
            /// </summary>
            public static readonly string CreateAssetGroup =
                @"mutation($input: AssetGroupInput!){
                      createAssetGroup(input: $input) {
            group_id
            scene_id
            project_id
            team_id
            name
            asset_ids
            created_by
            created_at
            last_modified
            operation
            is_deleted
            assets
            {
                team_id
                asset_id
                scene_id
                project_id
                name
                asset_type
                asset_subtype
                clip_subtype
                last_modified
                created_at
                created_by
                file_last_modified
                thumb_size_jpg
                thumb_size_png
                folder_path
                folder_id
                take_metadata
                is_deleted
                server_sync_ts
                temp_id
            }}}";

            /// <summary>
            /// Update and delete both take AssetInput and return the full 28-field asset.
            /// </summary>
            public static readonly string UpdateAsset =
                @"mutation($input: AssetInput!){
                      updateAsset(input: $input) {
                        team_id
                        asset_id
                        scene_id
                        project_id
                        asset_reference
                        scene_asset_reference
                        name
                        asset_type
                        asset_subtype
                        clip_subtype
                        last_modified
                        created_at
                        created_by
                        file_last_modified
                        thumb_size_jpg
                        thumb_size_png
                        thumb_size_entities
                        fbx_size
                        operation
                        folder_path
                        folder_id
                        take_metadata
                        is_deleted
                        server_sync_ts
                        temp_id
                        expired_at
                        org_created_at
                        source_type}}";

            /// <summary>
            /// Same selection as CreateAssetGroup, so create and update responses have the same
            /// shape.
            /// </summary>
            public static readonly string UpdateAssetGroup =
                @"mutation($input: AssetGroupInput!){
                      updateAssetGroup(input: $input) {
            group_id
            scene_id
            project_id
            team_id
            name
            asset_ids
            created_by
            created_at
            last_modified
            operation
            is_deleted
            assets
            {
                team_id
                asset_id
                scene_id
                project_id
                name
                asset_type
                asset_subtype
                clip_subtype
                last_modified
                created_at
                created_by
                file_last_modified
                thumb_size_jpg
                thumb_size_png
                folder_path
                folder_id
                take_metadata
                is_deleted
                server_sync_ts
                temp_id
            }}}";

            /// <summary>
            /// Delete returns the full asset record, including is_deleted and operation.
            /// </summary>
            public static readonly string DeleteAsset =
                @"mutation($input: AssetInput!){
                      deleteAsset(input: $input) {
                        team_id
                        asset_id
                        scene_id
                        project_id
                        asset_reference
                        scene_asset_reference
                        name
                        asset_type
                        asset_subtype
                        clip_subtype
                        last_modified
                        created_at
                        created_by
                        file_last_modified
                        thumb_size_jpg
                        thumb_size_png
                        thumb_size_entities
                        fbx_size
                        operation
                        folder_path
                        folder_id
                        take_metadata
                        is_deleted
                        server_sync_ts
                        temp_id
                        expired_at
                        org_created_at
                        source_type}}";

            /// <summary>
            /// Takes the same AssetGroupInput as create and update, and returns the group record.
            /// </summary>
            public static readonly string DeleteAssetGroup =
                @"mutation($input: AssetGroupInput!){
                      deleteAssetGroup(input: $input) {
            group_id
            scene_id
            project_id
            team_id
            name
            asset_ids
            created_by
            created_at
            last_modified
            operation
            is_deleted
            assets
            {
                team_id
                asset_id
                scene_id
                project_id
                name
                asset_type
                asset_subtype
                clip_subtype
                last_modified
                created_at
                created_by
                file_last_modified
                thumb_size_jpg
                thumb_size_png
                folder_path
                folder_id
                take_metadata
                is_deleted
                server_sync_ts
                temp_id
            }}}";

            /// <summary>
            /// Team-level counterpart of CreateAsset, with the same input type and the same
            /// selection.
            /// </summary>
            public static readonly string CreateTeamAsset =
                @"mutation($input: CreateAssetInput!){
                      createTeamAsset(input: $input) {
                        team_id
                        asset_id
                        scene_id
                        project_id
                        asset_reference
                        scene_asset_reference
                        name
                        asset_type
                        asset_subtype
                        clip_subtype
                        last_modified
                        created_at
                        created_by
                        file_last_modified
                        thumb_size_jpg
                        thumb_size_png
                        thumb_size_entities
                        fbx_size
                        operation
                        folder_path
                        folder_id
                        take_metadata
                        is_deleted
                        server_sync_ts
                        temp_id
                        expired_at
                        org_created_at
                        source_type}}";

            /// <summary>
            /// Team-level counterpart of UpdateAsset, taking AssetInput.
            /// </summary>
            public static readonly string UpdateTeamAsset =
                @"mutation($input: AssetInput!){
                      updateTeamAsset(input: $input) {
                        team_id
                        asset_id
                        scene_id
                        project_id
                        asset_reference
                        scene_asset_reference
                        name
                        asset_type
                        asset_subtype
                        clip_subtype
                        last_modified
                        created_at
                        created_by
                        file_last_modified
                        thumb_size_jpg
                        thumb_size_png
                        thumb_size_entities
                        fbx_size
                        operation
                        folder_path
                        folder_id
                        take_metadata
                        is_deleted
                        server_sync_ts
                        temp_id
                        expired_at
                        org_created_at
                        source_type}}";

            /// <summary>
            /// Team-level counterpart of DeleteAsset, taking AssetInput.
            /// </summary>
            public static readonly string DeleteTeamAsset =
                @"mutation($input: AssetInput!){
                      deleteTeamAsset(input: $input) {
                        team_id
                        asset_id
                        scene_id
                        project_id
                        asset_reference
                        scene_asset_reference
                        name
                        asset_type
                        asset_subtype
                        clip_subtype
                        last_modified
                        created_at
                        created_by
                        file_last_modified
                        thumb_size_jpg
                        thumb_size_png
                        thumb_size_entities
                        fbx_size
                        operation
                        folder_path
                        folder_id
                        take_metadata
                        is_deleted
                        server_sync_ts
                        temp_id
                        expired_at
                        org_created_at
                        source_type}}";

            /// <summary>
            /// The image travels as a String! variable holding base64 text, not as a file part. The
            /// response carries the resulting user_id and image_url.
            /// </summary>
            public static readonly string UploadUserAvatar = @$"mutation($base64_string: String!){{
                        uploadUserAvatar(base64_string: $base64_string) {{{USER_AVATAR_FIELDS}}}}}";

            /// <summary>
            /// Takes TeamUsersLastSeenInput and returns the three last-seen fields through
            /// interpolation.
            /// </summary>
            public static readonly string createTeamUsersLastSeen =
                @$"mutation($input: TeamUsersLastSeenInput!){{
                        createTeamUsersLastSeen(input: $input) {{{TEAM_USERS_LAST_SEEN_FIELDS}}}}}";

            /// <summary>
            /// Uses the same input type and fields as createTeamUsersLastSeen.
            /// </summary>
            public static readonly string deleteTeamUsersLastSeen =
                @$"mutation($input: TeamUsersLastSeenInput!){{
                        deleteTeamUsersLastSeen(input: $input){{{TEAM_USERS_LAST_SEEN_FIELDS}}}}}";

            /// <summary>
            /// Plain verbatim string with the preset fields written inline, matching PRESET_FIELDS.
            /// </summary>
            public static readonly string CreateTeamPreset =
                @"mutation($input: PresetInput!){
                    createTeamPreset(input: $input){
            preset_id
            team_id
            user_id
            name
            preset_type
            preset_data
            last_modified
            created_at
            created_by
            is_deleted
            operation}}";

            /// <summary>
            /// Same input type and selection as CreateTeamPreset.
            /// </summary>
            public static readonly string UpdateTeamPreset =
                @"mutation($input: PresetInput!){
                    updateTeamPreset(input: $input){
            preset_id
            team_id
            user_id
            name
            preset_type
            preset_data
            last_modified
            created_at
            created_by
            is_deleted
            operation}}";

            /// <summary>
            /// Unlike create and update, delete takes two ID! variables, preset_id and team_id,
            /// instead of a PresetInput object.
            /// </summary>
            public static readonly string DeleteTeamPreset =
                @"mutation($preset_id: ID!, $team_id: ID!){
                    deleteTeamPreset(preset_id: $preset_id, team_id: $team_id){
            preset_id
            team_id
            user_id
            name
            preset_type
            preset_data
            last_modified
            created_at
            created_by
            is_deleted
            operation}}";

            /// <summary>
            /// The texture mutations all take TextureInput and return the thirteen texture fields,
            /// including md5 and file_size.
            /// </summary>
            public static readonly string CreateTextureV2 =
                @"mutation($input: TextureInput!){
                    createTextureV2(input: $input){
            team_id
            project_id
            scene_id
            asset_id
            texture_id
            name
            created_by
            md5
            created_at
            file_last_modified
            file_size
            is_deleted
            last_modified}}";

            /// <summary>
            /// Shares TextureInput and the texture selection with CreateTextureV2 and
            /// UpdateTexture.
            /// </summary>
            public static readonly string DeleteTexture =
                @"mutation($input: TextureInput!){
                    deleteTexture(input: $input){
            team_id
            project_id
            scene_id
            asset_id
            texture_id
            name
            created_by
            md5
            created_at
            file_last_modified
            file_size
            is_deleted
            last_modified}}";

            /// <summary>
            /// Same input type and selection as the other texture mutations.
            /// </summary>
            public static readonly string UpdateTexture =
                @"mutation($input: TextureInput!){
                    updateTexture(input: $input){
            team_id
            project_id
            scene_id
            asset_id
            texture_id
            name
            created_by
            md5
            created_at
            file_last_modified
            file_size
            is_deleted
            last_modified}}";

            /// <summary>
            /// A single mutation serves both scene and project thumbnails. The result selects both
            /// project_id and scene_id, plus the thumb_url.
            /// </summary>
            public static readonly string UploadSceneOrProjectThumbnail =
                @"mutation($input: UploadSceneOrProjectThumbnailInput!){
                    uploadSceneOrProjectThumbnail(input: $input){
            project_id
            scene_id
            thumb_url
        }}";

            /// <summary>
            /// Sends the client's changes and reads back the server's list in the
            /// ASSET_CHANGE_FIELDS shape. That shape includes last_server_ts, and each entry
            /// carries a server_ts.
            /// </summary>
            public static readonly string SyncSceneAssetChanges =
                @"mutation($input: SyncAssetChangesInput!){
                      syncSceneAssetChanges(input: $input) {
            scene_id
            asset_id
            last_server_ts
            change_list {
                scene_id
                asset_id
                id
                index
                client_ts
                server_ts
                created_by
                property_path
                property_data
            }
            changes_s3_url}}";

            /// <summary>
            /// Returns the destination project, the destination scene and the sample scene, in the
            /// reduced shape from COPY_SAMPLE_ASSETS_RESULT_FIELDS.
            /// </summary>
            public static readonly string CopySampleAssetsToNewScene =
                @$"mutation($input: CopySampleAssetsInput!){{
                    copySampleAssetsToNewScene(input: $input){{{COPY_SAMPLE_ASSETS_RESULT_FIELDS}}}}}";

            /// <summary>
            /// Same input type (CreateAssetInput) and selection as CreateAsset, sent to the
            /// createAssetV2 field.
            /// </summary>
            public static readonly string CreateAssetV2 =
                @"mutation($input: CreateAssetInput!){
                      createAssetV2(input: $input) {
                        team_id
                        asset_id
                        scene_id
                        project_id
                        asset_reference
                        scene_asset_reference
                        name
                        asset_type
                        asset_subtype
                        clip_subtype
                        last_modified
                        created_at
                        created_by
                        file_last_modified
                        thumb_size_jpg
                        thumb_size_png
                        thumb_size_entities
                        fbx_size
                        operation
                        folder_path
                        folder_id
                        take_metadata
                        is_deleted
                        server_sync_ts
                        temp_id
                        expired_at
                        org_created_at
                        source_type}}";

            /// <summary>
            /// Same input type and selection as CreateAssetGroup, sent to createAssetGroupV2.
            /// </summary>
            public static readonly string CreateAssetGroupV2 =
                @"mutation($input: AssetGroupInput!){
                      createAssetGroupV2(input: $input) {
            group_id
            scene_id
            project_id
            team_id
            name
            asset_ids
            created_by
            created_at
            last_modified
            operation
            is_deleted
            assets
            {
                team_id
                asset_id
                scene_id
                project_id
                name
                asset_type
                asset_subtype
                clip_subtype
                last_modified
                created_at
                created_by
                file_last_modified
                thumb_size_jpg
                thumb_size_png
                folder_path
                folder_id
                take_metadata
                is_deleted
                server_sync_ts
                temp_id
            }}}";
        }

        /// <summary>
        /// These are methods rather than fields because the ids are placed into the text itself.
        /// Each call builds a new string, and no variables are declared or sent.
        /// </summary>
        static public class Subscriptions
        {
            /// <summary>
            /// String concatenation uses teamId's ToString output between double quotes. In this
            /// plain verbatim literal, the trailing "}}" is two literal braces that close the
            /// selection and then the subscription.
            /// </summary>
            public static string OnProjectEvent(TeamId teamId) =>
                "subscription { onProjectEvent(team_id: \"" + teamId + "\"){ " +
                @"
                        project_id
                        team_id
                        name
                        last_modified
                        created_by
                        created_at
                        operation
                        thumbnail_last_modified
                        is_deleted }} ";

            /// <summary>
            /// A non-null projectId gives a subscription filtered by team and project; otherwise
            /// the team_id argument alone is sent. Both branches select the same scene fields, so
            /// handlers parse events the same way either way.
            /// </summary>
            public static string OnSceneEvent(TeamId teamId, ProjectId projectId) =>
                projectId != null ?
                "subscription { onSceneEvent(team_id: \"" + teamId + "\", project_id: \"" + projectId + "\"){ " +
                @"
                        team_id
                        project_id
                        scene_id
                        source_team_id
                        source_project_id
                        source_scene_id
                        name
                        last_modified
                        created_by
                        created_at
                        operation
                        thumbnail_last_modified
                        is_deleted }} " :
                "subscription { onSceneEvent(team_id: \"" + teamId + "\"){ " +
                @"
                        team_id
                        project_id
                        scene_id
                        source_team_id
                        source_project_id
                        source_scene_id
                        name
                        last_modified
                        created_by
                        created_at
                        operation
                        thumbnail_last_modified
                        is_deleted }} ";

            /// <summary>
            /// Filtered by scene id only. Each event carries the full 28 asset fields.
            /// </summary>
            public static string OnSceneAssetEvent(SceneId sceneId) =>
                "subscription { onSceneAssetEvent(scene_id: \"" + sceneId + "\"){ " +
                @"
                        team_id
                        asset_id
                        scene_id
                        project_id
                        asset_reference
                        scene_asset_reference
                        name
                        asset_type
                        asset_subtype
                        clip_subtype
                        last_modified
                        created_at
                        created_by
                        file_last_modified
                        thumb_size_jpg
                        thumb_size_png
                        thumb_size_entities
                        fbx_size
                        operation
                        folder_path
                        folder_id
                        take_metadata
                        is_deleted
                        server_sync_ts
                        temp_id
                        expired_at
                        org_created_at
                        source_type }} ";

            /// <summary>
            /// Team-wide asset events, with the same selection as OnSceneAssetEvent but filtered by
            /// team_id.
            /// </summary>
            public static string OnAssetEvent(TeamId teamId) =>
                "subscription { onAssetEvent(team_id: \"" + teamId + "\"){ " +
                @"
                        team_id
                        asset_id
                        scene_id
                        project_id
                        asset_reference
                        scene_asset_reference
                        name
                        asset_type
                        asset_subtype
                        clip_subtype
                        last_modified
                        created_at
                        created_by
                        file_last_modified
                        thumb_size_jpg
                        thumb_size_png
                        thumb_size_entities
                        fbx_size
                        operation
                        folder_path
                        folder_id
                        take_metadata
                        is_deleted
                        server_sync_ts
                        temp_id
                        expired_at
                        org_created_at
                        source_type }} ";
        }
    }
}
