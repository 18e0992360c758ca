using EntitiesExporters.Export;

namespace StudioRuntimes.Presets
{
    /// <summary>A preset of the scene's export options.</summary>
    public interface IExportOptionsPreset : IStudioPreset<ExportOptions>
    {
    }
}
