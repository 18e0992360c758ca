using Entities.Exporters;

namespace EntitiesExporters.Export {
    /// <summary>How joints are named: as the skeleton's entities, or by the humanoid bone bound to them.</summary>
    public enum ExportSkeletonNamingSet {
        [ExportOption("Newton", Tooltip = "The skeleton's own joint names")] Newton = 0,
        [ExportOption("Humanoid", Tooltip = "Bound joints named after their humanoid bone")] HumanoidBones = 1,
    }
}
