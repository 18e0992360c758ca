/*
 * Lazily loads a world and a mesh resource for one character through ResourceLoader, caching each
 * in its own static field. A missing resource returns null and is retried on the next call.
 */
namespace EntitiesResources
{
	public class RoemerResource
	{
		private const string ROEMER_WORLD_RESOURCE_PATH = "Resources.Roemer.entities";
		private const string ROEMER_MESH_RESOURCE_PATH = "Resources.RoemerMesh.entities";

		private static byte[] cachedWorldBytes = null;
		private static byte[] cachedMeshBytes = null;


		public static byte[] GetWorld()
		{
			if (cachedWorldBytes == null)
			{
				cachedWorldBytes = ResourceLoader.LoadEmbeddedResource(ROEMER_WORLD_RESOURCE_PATH);
			}

			return cachedWorldBytes;
		}

		public static byte[] GetMeshEntity()
		{
			if (cachedMeshBytes == null)
			{
				cachedMeshBytes = ResourceLoader.LoadEmbeddedResource(ROEMER_MESH_RESOURCE_PATH);
			}

			return cachedMeshBytes;
		}
	}
}
