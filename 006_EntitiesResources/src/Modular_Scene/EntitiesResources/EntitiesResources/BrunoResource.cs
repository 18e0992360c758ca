/*
 * Hands out the bytes of two embedded resources, a world and a mesh. Each is read through
 * ResourceLoader on first request and kept in a static field, so later calls return the same
 * array.
 */
namespace EntitiesResources
{
	public class BrunoResource
	{
		private const string BRUNO_WORLD_RESOURCE_PATH = "Resources.Bruno.entities";
		private const string BRUNO_MESH_RESOURCE_PATH = "Resources.BrunoMesh.entities";

		private static byte[] s_cachedWorldBytes = null;
		private static byte[] s_cachedMeshBytes = null;


		public static byte[] GetWorld()
		{
			if (s_cachedWorldBytes == null)
			{
				s_cachedWorldBytes = ResourceLoader.LoadEmbeddedResource(BRUNO_WORLD_RESOURCE_PATH);
			}

			return s_cachedWorldBytes;
		}

		public static byte[] GetMeshEntity()
		{
			if (s_cachedMeshBytes == null)
			{
				s_cachedMeshBytes = ResourceLoader.LoadEmbeddedResource(BRUNO_MESH_RESOURCE_PATH);
			}

			return s_cachedMeshBytes;
		}
	}
}
