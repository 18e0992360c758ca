namespace EntitiesExporters.Export {
    /// <summary>A set of skeleton choices made for a target application; Custom leaves them to the user.</summary>
    public enum ExportOptionsPreset {
        Default = 0,
        Custom = 1,
    }
}
