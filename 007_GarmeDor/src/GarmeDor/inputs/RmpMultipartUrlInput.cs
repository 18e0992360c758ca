/*
 * Describes a planned multipart upload by its file size in MB and its part count.
 */
namespace GarmeDor.models.inputs {
	public class RmpMultipartUrlInput {
		public float file_size_mb;
		public int part_count = 0;
	}
}
