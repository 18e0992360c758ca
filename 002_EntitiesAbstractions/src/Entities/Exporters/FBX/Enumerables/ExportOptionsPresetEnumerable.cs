/*
 * Ties the format-filtered preset list to the ExportOptionsPreset enum.
 */
using EntitiesExporters.Export;

namespace Entities.Exporters.FBX.Enumerables {
    public class ExportOptionsPresetEnumerable : ExportPresetEnumerable<ExportOptionsPreset> {
        public ExportOptionsPresetEnumerable(ExportFormats format) : base(format) { }
    }
}
