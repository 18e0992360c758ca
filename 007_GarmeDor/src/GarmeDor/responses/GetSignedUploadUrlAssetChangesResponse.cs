/*
 * Carries the GetSignedUploadUrlAssetChanges result as one plain string.
 */
namespace GarmeDor.models.responses {
	internal class GetSignedUploadUrlAssetChangesResponse {
		public string GetSignedUploadUrlAssetChanges { get; set; }
	}
}
