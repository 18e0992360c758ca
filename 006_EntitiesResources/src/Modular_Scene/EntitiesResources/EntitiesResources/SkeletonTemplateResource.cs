/*
 * Returns the bytes of an embedded JSON skeleton template chosen by enum value. On first use it
 * builds a map from the five template types to their resource paths. It then loads each template
 * once and keeps its bytes in a second dictionary.
 */
using System.Collections.Generic;

namespace EntitiesResources
{
	public class SkeletonTemplateResource
	{
		public enum SkeletonTemplateType
		{
			Newton,
			HumanIK,
			Mixamo,
			UE4,
			Biped,
			/// <summary>
			/// Count has no path in the map, so asking for it makes the dictionary indexer throw
			/// KeyNotFoundException.
			/// </summary>
			Count
		}

		private const string NEWTON_TEMPLATE_RESOURCE_PATH = "Resources.skeletonTemplateNewton.json";
		private const string HUMANIK_TEMPLATE_RESOURCE_PATH = "Resources.skeletonTemplateHumanIK.json";
		private const string MIXAMO_TEMPLATE_RESOURCE_PATH = "Resources.skeletonTemplateMixamo.json";
		private const string UE_TEMPLATE_RESOURCE_PATH = "Resources.skeletonTemplateUE4.json";
		private const string BIPED_TEMPLATE_RESOURCE_PATH = "Resources.skeletonTemplateBiped.json";


		private static Dictionary<SkeletonTemplateType, string> cachedTemplateResourcePath;
		private static Dictionary<SkeletonTemplateType, byte[]> cachedTemplateBytes;

		public static byte[] GetSkeletonTemplate(SkeletonTemplateType templateType)
		{
			if (cachedTemplateResourcePath == null)
			{
				cachedTemplateResourcePath = new Dictionary<SkeletonTemplateType, string>();
				cachedTemplateResourcePath.Add(SkeletonTemplateType.Newton, NEWTON_TEMPLATE_RESOURCE_PATH);
				cachedTemplateResourcePath.Add(SkeletonTemplateType.HumanIK, HUMANIK_TEMPLATE_RESOURCE_PATH);
				cachedTemplateResourcePath.Add(SkeletonTemplateType.Mixamo, MIXAMO_TEMPLATE_RESOURCE_PATH);
				cachedTemplateResourcePath.Add(SkeletonTemplateType.UE4, UE_TEMPLATE_RESOURCE_PATH);
				cachedTemplateResourcePath.Add(SkeletonTemplateType.Biped, BIPED_TEMPLATE_RESOURCE_PATH);
			}

			if (cachedTemplateBytes == null)
			{
				cachedTemplateBytes = new Dictionary<SkeletonTemplateType, byte[]>();
			}

			// Whatever the load returns is stored, null included, so a template missing from the
			// assembly stays null for the life of the process. For Mixamo, the first call loads
			// Resources.skeletonTemplateMixamo.json and later calls reuse it.
			if (!cachedTemplateBytes.ContainsKey(templateType))
			{
				var path = cachedTemplateResourcePath[templateType];
				cachedTemplateBytes.Add(templateType, ResourceLoader.LoadEmbeddedResource(path));
			}

			return cachedTemplateBytes[templateType];
		}
	}
}
