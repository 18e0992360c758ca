/*
 * Provides A-pose and T-pose data from two embedded resources. Each is loaded through
 * ResourceLoader the first time it is asked for and cached in a static field; a missing resource
 * returns null and is looked up again next time.
 */
namespace EntitiesResources
{
	public class MetahumanResource
	{
		private const string METAHUMAN_APOSE_RESOURCE_PATH = "Resources.MetahumanAPose.entities";
		private const string METAHUMAN_TPOSE_RESOURCE_PATH = "Resources.MetahumanTPose.entities";

		private static byte[] cacheMetahumanAPoseBytes = null;
		private static byte[] cacheMetahumanTPoseBytes = null;

		public static byte[] GetAPoseData()
		{
			if (cacheMetahumanAPoseBytes == null)
			{
				cacheMetahumanAPoseBytes = ResourceLoader.LoadEmbeddedResource(METAHUMAN_APOSE_RESOURCE_PATH);
			}

			return cacheMetahumanAPoseBytes;
		}

		public static byte[] GetTPoseData()
		{
			if (cacheMetahumanTPoseBytes == null)
			{
				cacheMetahumanTPoseBytes = ResourceLoader.LoadEmbeddedResource(METAHUMAN_TPOSE_RESOURCE_PATH);
			}

			return cacheMetahumanTPoseBytes;
		}
	}
}
