/*
 * Checks that an export folder path is non-blank, exists and has no invalid characters, and
 * supplies a default Exports folder under persistent data, creating it when missing.
 */
using Entities.Abstractions.Helper.IO;

namespace Studio2.Scripts.Utilities
{
    public static class ExportUtilities
    {
        public static bool IsValidExportFolder(string exportDir) =>
            !string.IsNullOrWhiteSpace(exportDir)
            && IOHelper.DirectoryExists(exportDir)
            && !IOHelper.PathContainsInvalidCharacters(exportDir);

        public static string GetDefaultExportFolder()
        {
            var folder = Jalvorix.CrossPlatform.PathPersistentData("Exports");
            Jalvorix.CrossPlatform.CreateFolderIfNotExist(folder);
            return folder;
        }
    }
}
