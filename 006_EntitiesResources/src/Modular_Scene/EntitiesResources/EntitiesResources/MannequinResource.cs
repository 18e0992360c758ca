/*
 * Serves six embedded resources for one character: a world, A-pose and T-pose data, and body,
 * faceless head and face meshes. Every getter follows the same pattern: if its static field is
 * null, it asks ResourceLoader for the bytes, stores them and returns the field. The first
 * successful load therefore fixes the array that every later caller receives. Callers share that
 * array, so a write into a returned array changes what the next caller sees. A resource that is
 * not embedded yields null, which is not remembered, so the lookup runs again on each call.
 */
namespace EntitiesResources
{
	public class MannequinResource
	{
		private const string WORLD_RESOURCE_PATH = "Resources.Mannequin.entities";
		private const string APOSE_RESOURCE_PATH = "Resources.MannequinAPose.entities";
		private const string TPOSE_RESOURCE_PATH = "Resources.MannequinTPose.entities";
		private const string BODY_MESH_RESOURCE_PATH = "Resources.MannequinBodyMesh.entities";
		private const string HEAD_MESH_RESOURCE_PATH = "Resources.MannequinHeadFacelessMesh.entities";
		private const string HEAD_FACE_MESH_RESOURCE_PATH = "Resources.MannequinHeadFaceMesh.entities";


		private static byte[] s_cachedWorldBytes = null;
		private static byte[] s_cacheAPoseBytes = null;
		private static byte[] s_cacheTPoseBytes = null;
		private static byte[] s_cachedBodyMeshBytes = null;
		private static byte[] s_cachedHeadMeshBytes = null;
		private static byte[] s_cachedHeadFaceMeshBytes = null;

		public static byte[] GetWorld()
		{
			if (s_cachedWorldBytes == null)
			{
				s_cachedWorldBytes = ResourceLoader.LoadEmbeddedResource(WORLD_RESOURCE_PATH);
			}

			return s_cachedWorldBytes;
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
