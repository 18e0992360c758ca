// Stands in for SFB (the Standalone File Browser, an OS file dialog): the dialog's question is asked on
// the console and the person (or a test, through the console) answers with a path; an empty answer is
// a cancel. Only answers that name an existing file or folder are returned.
using System;
using System.IO;
using System.Linq;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;
        public ExtensionFilter(string filterName, params string[] filterExtensions) { Name = filterName; Extensions = filterExtensions; }
    }

    public static class StandaloneFileBrowser
    {
        public static string[] OpenFilePanel(string title, string directory, string extension, bool multiselect)
            => OpenFilePanel(title, directory, string.IsNullOrEmpty(extension) ? null : new[] { new ExtensionFilter("", extension) }, multiselect);

        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            var allowed = extensions?.SelectMany(e => e.Extensions).Select(e => "." + e.TrimStart('.')).ToArray();
            var kinds = allowed == null || allowed.Length == 0 ? "any file" : string.Join(", ", allowed);
            return Ask($"{title} ({kinds}{(multiselect ? ", several separated by ';'" : "")}) in {directory}:", multiselect)
                .Select(p => Path.IsPathRooted(p) || string.IsNullOrEmpty(directory) ? p : Path.Combine(directory, p))
                .Where(p => File.Exists(p) && (allowed == null || allowed.Length == 0 || allowed.Any(a => p.EndsWith(a, StringComparison.OrdinalIgnoreCase))))
                .ToArray();
        }

        public static string[] OpenFolderPanel(string title, string directory, bool multiselect)
            => Ask($"{title} (a folder) in {directory}:", multiselect)
                .Select(p => Path.IsPathRooted(p) || string.IsNullOrEmpty(directory) ? p : Path.Combine(directory, p))
                .Where(Directory.Exists).ToArray();

        static string[] Ask(string question, bool multiselect)
        {
            Console.WriteLine(question);
            var answer = Console.ReadLine()?.Trim() ?? "";
            if (answer.Length == 0) return Array.Empty<string>();
            return multiselect ? answer.Split(';').Select(a => a.Trim()).Where(a => a.Length > 0).ToArray() : new[] { answer };
        }
    }
}
