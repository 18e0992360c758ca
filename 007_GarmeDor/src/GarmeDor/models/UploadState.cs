/*
 * Progress of one upload, which starts as Pending, with its URL data and completed part ETags.
 */
using GarmeDor.models.assets;

namespace GarmeDor.models
{
	public class UploadState
	{
		public UploadStatus status;
		public RmpTempAssetUrl urlData;
		public string[] completedPartETags;
		
		public UploadState(RmpTempAssetUrl urlData) {
			status = UploadStatus.Pending;
			this.urlData = urlData;
			// Three multipart URLs give three ETag slots, and a null multipart_urls gives an empty
			// array.
			completedPartETags = new string[urlData.multipart_urls?.Length ?? 0];
		}
	}
}
