/*
 * Thumbnail URL for one scene in one project. The constructor sets all three values, and the
 * private setters stop them from changing afterwards.
 */
using GarmeDor.models.ValueObjects;

namespace GarmeDor.models
{
    public class RmpProjectSceneThumbnail
    {
        public ProjectId project_id { get; private set; }
        public SceneId scene_id { get; private set; }
        public string thumb_url { get; private set; }

        public RmpProjectSceneThumbnail(ProjectId project_id, SceneId scene_id, string thumb_url)
        {
            this.project_id = project_id;
            this.scene_id = scene_id;
            this.thumb_url = thumb_url;
        }
    }
}
