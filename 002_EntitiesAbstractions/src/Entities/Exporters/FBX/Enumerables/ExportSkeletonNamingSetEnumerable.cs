/*
 * Ties the format-filtered preset list to the ExportSkeletonNamingSet enum.
 */
using EntitiesExporters.Export;

namespace Entities.Exporters.FBX.Enumerables {
    public class ExportSkeletonNamingSetEnumerable : ExportPresetEnumerable<ExportSkeletonNamingSet> {
        public ExportSkeletonNamingSetEnumerable(ExportFormats format) : base(format) { }
    }
}
