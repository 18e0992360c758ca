using Entities.Exporters;

namespace EntitiesExporters.Export {
    /// <summary>Which joints are written: the whole Newton skeleton, or only the bones bound to the humanoid.</summary>
    public enum ExportSkeletonTarget {
        [ExportOption("Newton", Tooltip = "Every joint of the actor's skeleton")] NewtonSkeleton = 0,
        [ExportOption("Humanoid bones", Tooltip = "Only the bones bound to the humanoid")] HumanoidBones = 1,
    }
}
