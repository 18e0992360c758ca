namespace EntitiesExporters.Export {
    /// <summary>Which joints are written: the whole Newton skeleton, or only the bones bound to the humanoid.</summary>
    public enum ExportSkeletonTarget {
        NewtonSkeleton = 0,
        HumanoidBones = 1,
    }
}
