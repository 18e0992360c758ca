/*
 * Ties the format-filtered preset list to the ExportSkeletonPose enum.
 */
using EntitiesExporters.Export;

namespace Entities.Exporters.FBX.Enumerables {
    public class ExportSkeletonPoseEnumerable : ExportPresetEnumerable<ExportSkeletonPose> {
        public ExportSkeletonPoseEnumerable(ExportFormats format) : base(format) { }
    }
}
