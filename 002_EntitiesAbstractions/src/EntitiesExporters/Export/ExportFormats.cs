/*
 * The file formats an export can write; GLTF and CSV are marked advanced.
 */
using Entities.Exporters;

namespace EntitiesExporters.Export {
    public enum ExportFormats {
        [ExportOption("FBX")] FBX = 0,
        [ExportOption("BVH")] BVH = 1,
        [ExportOption("GLTF", IsAdvanced = true)] GLTF = 2,
        [ExportOption("CSV", IsAdvanced = true)] CSV = 3,
    }
}
