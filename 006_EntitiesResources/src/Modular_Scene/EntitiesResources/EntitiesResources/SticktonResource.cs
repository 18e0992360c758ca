/*
 * Supplies embedded resources for the Stickton model, which comes in two variants marked 3 and 4
 * in each path. Each variant has a world, a body mesh, a faceless head mesh and a head face mesh,
 * and there are also two T-pose data sets. Every getter checks its own static field, loads through
 * ResourceLoader when the field is null, and returns the stored array. Once found, each resource
 * is therefore read at most once.
 */
namespace EntitiesResources
{
	public class SticktonResource
	{
		public enum BodyParts
		{
			World,
			HeadMesh,
			HeadlessMesh,
			HeadFacelessMesh
		}

		/// <summary>
		/// Paths come in pairs that differ only in 3 or 4. A getter for one variant never touches
		/// the other variant's field, so loading one leaves the other unloaded.
		/// </summary>
		private const string STICKTON_3_WORLD_RESOURCE_PATH = "Resources.SticktonSpine3.entities";
		private const string STICKTON_4_WORLD_RESOURCE_PATH = "Resources.SticktonSpine4.entities";

		private const string STICKTON_BODY_3_MESH_RESOURCE_PATH = "Resources.SticktonBodySpine3Mesh.entities";
		private const string STICKTON_BODY_4_MESH_RESOURCE_PATH = "Resources.SticktonBodySpine4Mesh.entities";

		private const string STICKTON_HEAD_3_MESH_RESOURCE_PATH = "Resources.SticktonHeadFaceless3Mesh.entities";
		private const string STICKTON_HEAD_4_MESH_RESOURCE_PATH = "Resources.SticktonHeadFaceless4Mesh.entities";

        private const string STICKTON_HEAD_FACE_3_MESH_RESOURCE_PATH = "Resources.SticktonHeadFace3Mesh.entities";
        private const string STICKTON_HEAD_FACE_4_MESH_RESOURCE_PATH = "Resources.SticktonHeadFace4Mesh.entities";

        /// <summary>
        /// These two T-pose resources have no 3 or 4 variant.
        /// </summary>
        private const string RELAX_TPOSE_RESOURCE_PATH = "Resources.RelaxTPose.entities";
        private const string BIPED_TPOSE_RESOURCE_PATH = "Resources.BipedTPose.entities";

        /// <summary>
        /// Each field stays null until its getter finds the resource; a null result leaves it null,
        /// so the next call looks again.
        /// </summary>
        private static byte[] s_cachedWorld3Bytes = null;
        private static byte[] s_cachedWorld4Bytes = null;

        private static byte[] s_cachedBody3MeshBytes = null;
        private static byte[] s_cachedBody4MeshBytes = null;

        private static byte[] s_cachedHead3MeshBytes = null;
        private static byte[] s_cachedHead4MeshBytes = null;

        private static byte[] s_cachedHeadFace3MeshBytes = null;
        private static byte[] s_cachedHeadFace4MeshBytes = null;


        private static byte[] s_cacheRelaxTPoseBytes = null;
        private static byte[] s_cacheBipedTPoseBytes = null;


        /// <summary>
        /// Callers receive the cached array itself, so a write into it changes what every later
        /// caller of this getter gets.
        /// </summary>
        public static byte[] GetStickton4World()
		{
			if (s_cachedWorld4Bytes == null)
			{
				s_cachedWorld4Bytes = ResourceLoader.LoadEmbeddedResource(STICKTON_4_WORLD_RESOURCE_PATH);
			}

			return s_cachedWorld4Bytes;
		}

		public static byte[] GetStickton3World()
		{
			if (s_cachedWorld3Bytes == null)
			{
				s_cachedWorld3Bytes = ResourceLoader.LoadEmbeddedResource(STICKTON_3_WORLD_RESOURCE_PATH);
			}

			return s_cachedWorld3Bytes;
		}

		public static byte[] GetSticktonBody3MeshEntity()
		{
			if (s_cachedBody3MeshBytes == null)
			{
				s_cachedBody3MeshBytes = ResourceLoader.LoadEmbeddedResource(STICKTON_BODY_3_MESH_RESOURCE_PATH);
			}

			return s_cachedBody3MeshBytes;
		}

		public static byte[] GetSticktonBody4MeshEntity()
		{
			if (s_cachedBody4MeshBytes == null)
			{
				s_cachedBody4MeshBytes = ResourceLoader.LoadEmbeddedResource(STICKTON_BODY_4_MESH_RESOURCE_PATH);
			}

			return s_cachedBody4MeshBytes;
		}

		public static byte[] GetSticktonHead3MeshEntity()
		{
			if (s_cachedHead3MeshBytes == null)
			{
				s_cachedHead3MeshBytes = ResourceLoader.LoadEmbeddedResource(STICKTON_HEAD_3_MESH_RESOURCE_PATH);
			}

			return s_cachedHead3MeshBytes;
		}

		public static byte[] GetSticktonHead4MeshEntity()
		{
			if (s_cachedHead4MeshBytes == null)
			{
				s_cachedHead4MeshBytes = ResourceLoader.LoadEmbeddedResource(STICKTON_HEAD_4_MESH_RESOURCE_PATH);
			}

			return s_cachedHead4MeshBytes;
		}

        /// <summary>
        /// GetSticktonHead3MeshEntity loads the faceless head; this getter instead loads the
        /// separate face mesh for variant 3.
        /// </summary>
        public static byte[] GetSticktonHeadFace3MeshEntity()
        {
            if (s_cachedHeadFace3MeshBytes == null)
            {
                s_cachedHeadFace3MeshBytes = ResourceLoader.LoadEmbeddedResource(STICKTON_HEAD_FACE_3_MESH_RESOURCE_PATH);
            }

            return s_cachedHeadFace3MeshBytes;
        }

        /// <summary>
        /// Pairs with GetSticktonHeadFace3MeshEntity in the same way: the variant 4 face mesh,
        /// cached in its own field.
        /// </summary>
        public static byte[] GetSticktonHeadFace4MeshEntity()
        {
            if (s_cachedHeadFace4MeshBytes == null)
            {
                s_cachedHeadFace4MeshBytes = ResourceLoader.LoadEmbeddedResource(STICKTON_HEAD_FACE_4_MESH_RESOURCE_PATH);
            }

            return s_cachedHeadFace4MeshBytes;
        }

        /// <summary>
        /// Loads Resources.RelaxTPose.entities once and returns that same array on later calls.
        /// </summary>
        public static byte[] GetRelaxTPoseData()
		{
			if (s_cacheRelaxTPoseBytes == null)
			{
				s_cacheRelaxTPoseBytes = ResourceLoader.LoadEmbeddedResource(RELAX_TPOSE_RESOURCE_PATH);
			}

			return s_cacheRelaxTPoseBytes;
		}

        /// <summary>
        /// Loads Resources.BipedTPose.entities once into its own field, independent of the relax
        /// T-pose cache.
        /// </summary>
        public static byte[] GetBipedTPoseData()
        {
            if (s_cacheBipedTPoseBytes == null)
            {
                s_cacheBipedTPoseBytes = ResourceLoader.LoadEmbeddedResource(BIPED_TPOSE_RESOURCE_PATH);
            }

            return s_cacheBipedTPoseBytes;
        }

    }
}
