namespace EntitiesExporters.Export {
    /// <summary>The pose the skeleton's rest offsets are taken from: the scene as it stands, or the first exported frame.</summary>
    public enum ExportSkeletonPose {
        Scene = 0,
        FirstFrame = 1,
    }
}
