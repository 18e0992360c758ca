/*
 * Its single UploadSceneOrProjectThumbnail property holds the returned RmpProjectSceneThumbnail.
 */
namespace GarmeDor.models.responses {
	internal class UploadSceneOrProjectThumbnailResponse {
		public RmpProjectSceneThumbnail UploadSceneOrProjectThumbnail { get; set; }
	}
}
