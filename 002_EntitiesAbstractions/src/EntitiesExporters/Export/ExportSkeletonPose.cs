using Entities.Exporters;

namespace EntitiesExporters.Export {
    /// <summary>The pose the skeleton's rest offsets are taken from: the scene as it stands, or the first exported frame.</summary>
    public enum ExportSkeletonPose {
        [ExportOption("Scene", Tooltip = "The pose the skeleton has in the scene")] Scene = 0,
        [ExportOption("First frame", Tooltip = "The pose of the first exported frame", Formats = new[] { ExportFormats.FBX, ExportFormats.BVH, ExportFormats.GLTF })] FirstFrame = 1,
    }
}
