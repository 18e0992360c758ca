using EntitiesExporters.Export;
using Newtonsoft.Json;

namespace EntitiesExporters.Helper {
    /// <summary>Which export choices make sense together.</summary>
    public static class ExportOptionsHelper {
        /// <summary>FBX and glTF carry the body, trackers, face and mesh; BVH and CSV carry the skeleton alone.</summary>
        public static bool CanChooseIncludedData(ExportOptions options) => options.Format == ExportFormats.FBX || options.Format == ExportFormats.GLTF;

        public static bool CanChooseFbxOptions(ExportOptions options) => options.Format == ExportFormats.FBX;

        public static bool WillExportMesh(ExportOptions options) => CanChooseIncludedData(options) && options.ExportMesh;

        public static bool CanChooseEmbedTextures(ExportOptions options) => CanChooseFbxOptions(options) && options.ExportMesh;

        public static bool CanChooseExtractRootMotion(ExportOptions options) => options.Format != ExportFormats.CSV && options.ExportBodySkeleton;

        /// <summary>BVH and CSV hold one skeleton a file, so takes of several actors always go to separate files.</summary>
        public static bool CanChooseExportSeparateFile(ExportOptions options) => CanChooseIncludedData(options);

        public static bool CanCustomizeSkeletonOptions(ExportOptions options) => options.SkeletonPreset == ExportOptionsPreset.Custom;

        /// <summary>The joints or their names will differ from the Newton skeleton's.</summary>
        public static bool WillRetargetNewtonSkeleton(ExportOptions options) =>
            options.SkeletonTarget != ExportSkeletonTarget.NewtonSkeleton || options.NamingSet != ExportSkeletonNamingSet.Newton;

        /// <summary>The actor's root node above the hips exists only in the Newton skeleton.</summary>
        public static bool CanSetSkipActorRootNode(ExportOptions options) => options.SkeletonTarget == ExportSkeletonTarget.NewtonSkeleton;

        public static bool CanSetCustomRootNodeName(ExportOptions options) => options.Format != ExportFormats.CSV;

        public static bool AreDefaultOptions(ExportOptions options) =>
            JsonConvert.SerializeObject(options) == JsonConvert.SerializeObject(new ExportOptions());
    }
}
