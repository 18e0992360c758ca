/*
 * Loads one embedded mesh resource fresh on every call, without caching, and returns null if it is
 * absent.
 */
namespace EntitiesResources
{
	public class MiscResource
	{
		private const string COILPRO_MESH_RESOURCE_PATH = "Resources.CoilProMesh.entities";

		public static byte[] GetCoilProMesh()
		{
			return ResourceLoader.LoadEmbeddedResource(COILPRO_MESH_RESOURCE_PATH);
		}
	}
}
