/*
 * Carries everything needed to create one asset: where it belongs, its type strings, metadata,
 * timestamps, the creator, and the bookkeeping for a multipart upload. The constructor is the only
 * place here that fills in the type strings, turning enum values into the upper-case names that
 * are sent. Every other member is set by the caller after construction.
 */
using GarmeDor.models.assets;
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models.inputs {
    public class RmpCreateAsset {
		public TeamId team_id { get; set; }
        public ProjectId project_id { get; set; }
        public SceneId scene_id { get; set; }
        public AssetId asset_id { get; set; }
        /// <summary>
        /// These three are public fields rather than properties. They hold the multipart upload
        /// key, its upload ID and the ETag and index of each uploaded part.
        /// </summary>
        public string multipart_key;
        public string multipart_upload_id;
        public RmpMultipartPartInput[] multipart_parts;

        public string name { get; set; }
        public string asset_type { get; set; }
        public string asset_subtype { get; set; }
        public string scene_asset_reference { get; set; }
        public string take_metadata { get; set; }
        public string clip_subtype { get; set; }
        public string event_properties { get; set; }
        public string folder_path { get; set; }
        public bool is_deleted { get; set; }
        public FolderId folder_id { get; set; }
        public long created_at { get; set; }
        public long last_modified { get; set; }
        public UserId created_by { get; set; }
        public long file_last_modified { get; set; }
		public string temp_id { get; set; }
        public string asset_upload_url { get; set; }
        /// <summary>
        /// Nullable, so an asset with no origin creation time can leave this empty, which is not
        /// the same as zero.
        /// </summary>
        public long? org_created_at { get; set; }
        public SourceType source_type { get; set; }
        
        /// <summary>
        /// There is no parameterless constructor, so an asset type must always be given. Subtype
        /// and clip subtype default to Undefined. For example, new
        /// RmpCreateAsset(RmpAssetType.Take, clipSubType: RmpClipSubType.Motion_Clip) gives
        /// asset_type "TAKE", leaves asset_subtype null and sets clip_subtype "MOTION_CLIP".
        /// </summary>
        public RmpCreateAsset(
            RmpAssetType type, 
            RmpAssetSubType subType = RmpAssetSubType.Undefined, 
            RmpClipSubType clipSubType = RmpClipSubType.Undefined
            ) {
            // Each listed type maps to an upper-case string, with underscores between words, as in
            // ClipGroup becoming "CLIP_GROUP". A value that matches no case leaves asset_type
            // null.
            switch( type ) {
                case RmpAssetType.Action:               asset_type = "ACTION";              break;
                case RmpAssetType.Actor:                asset_type = "ACTOR";               break;
                case RmpAssetType.Animation:            asset_type = "ANIMATION";           break;
                case RmpAssetType.Camera:               asset_type = "CAMERA";              break;
                case RmpAssetType.Character:            asset_type = "CHARACTER";           break;
                case RmpAssetType.Imported_Character:   asset_type = "IMPORTED_CHARACTER";  break;
                case RmpAssetType.Environment:          asset_type = "ENVIRONMENT";         break;
                case RmpAssetType.Light:                asset_type = "LIGHT";               break;
                case RmpAssetType.Prop:                 asset_type = "PROP";                break;
                case RmpAssetType.Recording:            asset_type = "RECORDING";           break;
                case RmpAssetType.Take:                 asset_type = "TAKE";                break;
                case RmpAssetType.Live_Input:           asset_type = "LIVE_INPUT";          break;
                case RmpAssetType.Folder:               asset_type = "FOLDER";              break;
                case RmpAssetType.ClipGroup:            asset_type = "CLIP_GROUP";          break;
            }
            // Only Biped and Humanoid set a value. Undefined, the default, and any other value
            // leave asset_subtype null.
            switch( subType ) {
                case RmpAssetSubType.Biped:             asset_subtype = "BIPED";            break;
                case RmpAssetSubType.Humanoid:          asset_subtype = "HUMANOID";         break;
            }
            // Only the four clip kinds set a value. Undefined and any other value leave
            // clip_subtype null, so a default-constructed non-clip asset sends no clip subtype.
            switch( clipSubType ) {
                case RmpClipSubType.Actor_Clip:         clip_subtype = "ACTOR_CLIP";        break;
                case RmpClipSubType.Character_Clip:     clip_subtype = "CHARACTER_CLIP";    break;
                case RmpClipSubType.Live_Actor_Clip:    clip_subtype = "LIVE_ACTOR_CLIP";   break;
                case RmpClipSubType.Motion_Clip:        clip_subtype = "MOTION_CLIP";       break;
            }
        }
     }
}
