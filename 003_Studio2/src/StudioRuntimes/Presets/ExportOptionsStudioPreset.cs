using EntitiesExporters.Export;
using GarmeDor.models;

namespace StudioRuntimes.Presets
{
    /// <summary>A team preset of export options: its JSON data read as ExportOptions.</summary>
    public class ExportOptionsStudioPreset : StudioPreset, IExportOptionsPreset
    {
        public ExportOptionsStudioPreset(RmpPreset preset) : base(preset)
        {
        }

        ExportOptions IStudioPreset<ExportOptions>.PresetData => GetData<ExportOptions>();
    }
}
