namespace EntitiesExporters.Export {
    /// <summary>How joints are named: as the skeleton's entities, or by the humanoid bone bound to them.</summary>
    public enum ExportSkeletonNamingSet {
        Newton = 0,
        HumanoidBones = 1,
    }
}
