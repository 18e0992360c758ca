/*
 * Project model that syncs like other assets and can be built from the server's
 * project-with-scenes DTO. ID reads and writes project_id. UpdateFromImpl copies the
 * project-specific fields during the base UpdateFrom. FromDTO copies the DTO's fields into a new
 * instance but leaves the DTO's Scenes list behind.
 */
using System;
using Newtonsoft.Json;
using GarmeDor.models.ValueObjects;
using GarmeDorUtil;

namespace GarmeDor.models
{
	public class RmpProject : RmpAssetBase<RmpProject>
	{
		/// <summary>
		/// IsSampleProject compares this value to name with an exact, case-sensitive match.
		/// </summary>
		public const string SAMPLE_PROJECT_NAME = "My sample scenes";
        public const string DEFAULT_PROJECT_NAME = "My first project";
        public const string DEFAULT_USER_PROJECT_NAME = "{0}'s project";

        public ProjectId project_id { get; set; }
        public long thumbnail_last_modified { get; set; }		
	
		public override string ID
		{
			get { return project_id.Value; }
			set { project_id = ProjectId.FromString(value); }
		}

		protected override void UpdateFromImpl(RmpProject value)
		{
			team_id = value.team_id;
			project_id = value.project_id;
			thumbnail_last_modified = value.thumbnail_last_modified;
		}

		/// <summary>
        /// Checks if a project is a sample
        /// </summary>
        public bool IsSampleProject()
        {
            return name == SAMPLE_PROJECT_NAME;
        }
        
        /// <summary>
   		/// Checks if a project is editable by user
        /// </summary>
        public bool IsUserModifiable()
        {
            // Sample status is the only rule. A project named exactly "My sample scenes" returns
            // false, while "my sample scenes" or any other name returns true.
            if (IsSampleProject())
                return false;
            return true;
        }
        
        /// <summary>
        /// Throws ArgumentNullException on null input. The object initializer can set is_deleted
        /// because that setter is protected and this code belongs to RmpProject.
        /// </summary>
        public static RmpProject FromDTO(RmpProjectWithScenesDTO x)
        {
	        if (x == null)
	        {
		        throw new ArgumentNullException(nameof(x));
	        }
	        
	        return new RmpProject
	        {
		        team_id               = x.TeamId,
		        project_id            = x.ProjectId,
		        name                  = x.Name,
		        operation             = x.Operation,
		        last_modified         = x.LastModified,
		        thumbnail_last_modified   = x.ThumbnailLastModified,
		        is_deleted            = x.IsDeleted,
		        created_at            = x.CreatedAt,
		        created_by            = x.CreatedBy,
	        };
        }
	}
	
	public class RmpProjectWithScenesDTO : RmpObjectBaseDTO
	{
		[JsonProperty("project_id")]
		public ProjectId ProjectId { get; set; }
		[JsonProperty("thumbnail_last_modified")]
		public long ThumbnailLastModified { get; set; }
		public System.Collections.Generic.List<RmpScene> Scenes { get; set; }
	}
	
}
