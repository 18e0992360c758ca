/*
 * Upload state with one value, Pending, which is also its default.
 */
namespace GarmeDor.models.assets
{
	public enum UploadStatus
	{
		Pending
	}
}
