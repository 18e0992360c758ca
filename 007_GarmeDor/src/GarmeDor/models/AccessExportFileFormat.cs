/*
 * Export file formats FBX, BVH, GLTF and CSV, valued 0 to 3.
 */
namespace GarmeDor.models
{
	public enum AccessExportFileFormat
	{
		FBX,
		BVH,
		GLTF,
		CSV
	}
}
