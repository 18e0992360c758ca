using Entities.Exporters;

namespace EntitiesExporters.Export {
    /// <summary>A set of skeleton choices made for a target application; Custom leaves them to the user.</summary>
    public enum ExportOptionsPreset {
        [ExportOption("Default", Tooltip = "The Newton skeleton as recorded")] Default = 0,
        [ExportOption("Custom", Tooltip = "Choose the skeleton options yourself", IsAdvanced = true)] Custom = 1,
    }
}
