/*
 * Maps the names shown in export dropdowns back to ExportFormats, FbxFileFormat and FbxFileVersion
 * values. A shown attribute name or a member name matches first, then Enum.TryParse is tried.
 * Anything that still fails throws ArgumentException naming the enum.
 */
using System;
using EntitiesExporters.Export;
using EntitiesExporters.FbxSdkWrapper;

namespace Entities.Exporters.FBX {
    /// <summary>Reads the export choices back from the names the dropdowns show.</summary>
    public static class FBXExporterHelper {
        public static ExportFormats GetExportFormat(string name) => Get<ExportFormats>(name);
        public static FbxFileFormat GetFbxFormat(string name) => Get<FbxFileFormat>(name);
        public static FbxFileVersion GetFbxFileVersion(string name) => Get<FbxFileVersion>(name);

        private static T Get<T>(string name) where T : struct, Enum =>
            ExportOptionAttributeHelper.TryGetExportOptionEnumFromName(name, out T value) ? value
                : throw new ArgumentException($"'{name}' is not a {typeof(T).Name}.", nameof(name));
    }
}
