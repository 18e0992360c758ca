/*
 * Texture asset attached to a project scene. It is identified by texture_id rather than by the
 * inherited asset_id.
 */
using Newtonsoft.Json;
using GarmeDor.models.ValueObjects;
using GarmeDorUtil;

namespace GarmeDor.models
{
	public class RmpTexture : RmpSceneAssetBase
	{
		public string texture_id
		{
			get;
			set;
		}

		public string md5 { get; set; }

		[JsonConverter(typeof(TimestampConverter))]
		public long file_last_modified { get; set; }

		public long file_size { get; set; }
		
		public override string ID
		{
			get { return texture_id; }
			set { texture_id = value; }
		}

		public RmpTexture()
		{
		}

		/// <summary>
		/// Copy constructor that uses this class's own UpdateFrom, so it raises no events.
		/// project_id and texture_id are copied after that call.
		/// </summary>
		public RmpTexture(RmpTexture other)
		{
			name = other.name;
			created_by = other.created_by;
			team_id = other.team_id;
			scene_id = other.scene_id;
			asset_id = other.asset_id;
			UpdateFrom(other);
			project_id = other.project_id;
			texture_id = other.texture_id;
		}

		/// <param name="rmpAsset">New state for this asset</param>
		public void UpdateFrom(RmpTexture rmpAsset)
		{
			last_modified = rmpAsset.last_modified;
			name = rmpAsset.name;
			file_last_modified = rmpAsset.file_last_modified;
			created_at = rmpAsset.created_at;
			is_deleted = rmpAsset.is_deleted;
			md5 = rmpAsset.md5;
		}
	}
}
