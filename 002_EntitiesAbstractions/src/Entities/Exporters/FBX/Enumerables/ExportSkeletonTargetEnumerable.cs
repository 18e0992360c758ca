/*
 * Ties the format-filtered preset list to the ExportSkeletonTarget enum.
 */
using EntitiesExporters.Export;

namespace Entities.Exporters.FBX.Enumerables {
    public class ExportSkeletonTargetEnumerable : ExportPresetEnumerable<ExportSkeletonTarget> {
        public ExportSkeletonTargetEnumerable(ExportFormats format) : base(format) { }
    }
}
