/*
 * Serves the same six-resource set for another character: a world, A-pose and T-pose data, and
 * body, faceless head and face meshes. Each is filled lazily from ResourceLoader into its own
 * static field.
 */
namespace EntitiesResources
{
	public class MannyResource
	{
		private const string WORLD_RESOURCE_PATH = "Resources.Manny.entities";
		private const string APOSE_RESOURCE_PATH = "Resources.MannyAPose.entities";
		private const string TPOSE_RESOURCE_PATH = "Resources.MannyTPose.entities";
		private const string BODY_MESH_RESOURCE_PATH = "Resources.MannyBodyMesh.entities";
		private const string HEAD_MESH_RESOURCE_PATH = "Resources.MannyHeadFacelessMesh.entities";
		/// <summary>
		/// Each path is relative; ResourceLoader prepends the assembly name before looking it up.
		/// </summary>
		private const string HEAD_FACE_MESH_RESOURCE_PATH = "Resources.MannyHeadFaceMesh.entities";


		/// <summary>
		/// Null means not loaded yet. A missing resource also returns null, so its lookup is
		/// retried on the next call rather than remembered.
		/// </summary>
		private static byte[] s_cachedWorldMannyBytes = null;
		private static byte[] s_cacheAPoseBytes = null;
		private static byte[] s_cacheTPoseBytes = null;
		private static byte[] s_cachedBodyMeshBytes = null;
		private static byte[] s_cachedHeadMeshBytes = null;
		private static byte[] s_cachedHeadFaceMeshBytes = null;

		public static byte[] GetWorld()
		{
			if (s_cachedWorldMannyBytes == null)
			{
				// The returned array is the cached instance itself, so every caller of GetWorld
				// shares it and any write into it is seen by later callers.
				s_cachedWorldMannyBytes = ResourceLoader.LoadEmbeddedResource(WORLD_RESOURCE_PATH);
			}

			return s_cachedWorldMannyBytes;
		}

		public static byte[] GetAPoseData()
		{
			if (s_cacheAPoseBytes == null)
			{
				s_cacheAPoseBytes = ResourceLoader.LoadEmbeddedResource(APOSE_RESOURCE_PATH);
			}

			return s_cacheAPoseBytes;
		}

		public static byte[] GetTPoseData()
		{
			if (s_cacheTPoseBytes == null)
			{
				s_cacheTPoseBytes = ResourceLoader.LoadEmbeddedResource(TPOSE_RESOURCE_PATH);
			}

			return s_cacheTPoseBytes;
		}

		public static byte[] GetBodyMeshEntity()
		{
			if (s_cachedBodyMeshBytes == null)
			{
				s_cachedBodyMeshBytes = ResourceLoader.LoadEmbeddedResource(BODY_MESH_RESOURCE_PATH);
			}

			return s_cachedBodyMeshBytes;
		}

		public static byte[] GetHeadMeshEntity()
		{
			if (s_cachedHeadMeshBytes == null)
			{
				s_cachedHeadMeshBytes = ResourceLoader.LoadEmbeddedResource(HEAD_MESH_RESOURCE_PATH);
			}

			return s_cachedHeadMeshBytes;
		}

		public static byte[] GetHeadFaceMeshEntity()
		{
			if (s_cachedHeadFaceMeshBytes == null)
			{
				s_cachedHeadFaceMeshBytes = ResourceLoader.LoadEmbeddedResource(HEAD_FACE_MESH_RESOURCE_PATH);
			}

			return s_cachedHeadFaceMeshBytes;
		}
	}
}
