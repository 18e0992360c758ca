/*
 * Scene model that syncs like other assets. ID reads and writes scene_id, and the source_ fields
 * hold a separate team, project and scene reference.
 */
using Newtonsoft.Json;
using GarmeDor.models.ValueObjects;
using GarmeDorUtil;

namespace GarmeDor.models
{
	public class RmpScene : RmpAssetBase<RmpScene>
	{
		//required as this data model is used in deserialiser
		public RmpScene()
		{
		}

		public SceneId scene_id { get; set; }
		public ProjectId project_id { get; set; }
		public SceneId source_scene_id { get; set; }
		public ProjectId source_project_id { get; set; }

		[JsonProperty("source_team_id")]
		public TeamId source_team_id { get; set; }

		public long thumbnail_last_modified { get; set; }

		/// <summary>
		/// Runs inside the base UpdateFrom, after the shared fields and deletion state are copied
		/// and before onAssetUpdated fires, so handlers see these IDs already updated.
		/// </summary>
		protected override void UpdateFromImpl(RmpScene value)
		{
			team_id = value.team_id;
			project_id = value.project_id;
			scene_id = value.scene_id;
			source_team_id = value.source_team_id;
			source_project_id = value.source_project_id;
			source_scene_id = value.source_scene_id;
			thumbnail_last_modified = value.thumbnail_last_modified;
		}

		public override string ID
		{
			get { return scene_id.Value; }
			set { scene_id = SceneId.FromString(value); }
		}
	}
}
