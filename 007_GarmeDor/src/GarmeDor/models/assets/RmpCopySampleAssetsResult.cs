/*
 * Result of copying sample assets: target project and scene, plus source scene.
 */
namespace GarmeDor.models.assets
{
	public class RmpCopySampleAssetsResult
	{
		public RmpProject destination_project { get; set; }
		public RmpScene destination_scene { get; set; }
		public RmpScene sample_scene_to_copy { get; set; }
	}
}
