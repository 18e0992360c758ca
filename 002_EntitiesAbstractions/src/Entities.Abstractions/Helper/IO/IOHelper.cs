/*
 * Thin wrappers over File, Directory and Path that callers use instead of the framework calls
 * directly.
 */
using System.IO;
using System.Linq;

namespace Entities.Abstractions.Helper.IO {
    /// <summary>File-system helpers that take null or empty paths as absent.</summary>
    public static class IOHelper {
        public static bool FileExists(string path) => !string.IsNullOrEmpty(path) && File.Exists(path);

        public static bool DirectoryExists(string path) => !string.IsNullOrEmpty(path) && Directory.Exists(path);

        /// <summary>
        /// Unlike the checks above, a null or empty path reaches File.ReadAllText, which throws.
        /// </summary>
        public static string ReadAllText(string path) => File.ReadAllText(path);

        public static string[] ReadAllLines(string path) => File.ReadAllLines(path);

        public static void DeleteFile(string path) {
            // Going through FileExists makes a null, empty or missing path a no-op rather than an
            // error.
            if (FileExists(path))
                File.Delete(path);
        }

        /// <summary>
        /// A null or empty path counts as invalid, so the result is true for it.
        /// </summary>
        public static bool PathContainsInvalidCharacters(string path) =>
            string.IsNullOrEmpty(path) || path.IndexOfAny(Path.GetInvalidPathChars()) >= 0;

        /// <summary>
        /// Null becomes empty, and each invalid file-name character is dropped, e.g. "a/b" gives
        /// "ab".
        /// </summary>
        public static string RemoveInvalidCharsFromFileName(string fileName) =>
            new string((fileName ?? "").Where(c => !Path.GetInvalidFileNameChars().Contains(c)).ToArray());
    }
}
