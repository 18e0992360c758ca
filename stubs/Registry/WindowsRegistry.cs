// Stand-in for the Windows registry's string values under HKEY_CURRENT_USER and HKEY_LOCAL_MACHINE (the views keep the
// accepted terms-of-use version there): one JSON file per hive (RegistryStore), named by sub key and value name.
using System;
using System.IO;
using StudioRuntimes.Utilities;

namespace Studio2.Scripts.Utilities
{
    public static class WindowsRegistry
    {
        public enum Hive
        {
            CurrentUser,
            LocalMachine,
        }

        /// <summary>The folder holding one file per hive; by default beside the runtime's own registry file.</summary>
        public static string Folder { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Jalvorix", "Studio", "WindowsRegistry");

        public static bool IsSupported => true;

        private static RegistryStore Store(Hive hive) => new RegistryStore(Path.Combine(Folder, hive + ".json"));

        public static bool TryReadString(Hive hive, string subKey, string valueName, out string value)
        {
            value = Store(hive).GetValue(subKey + "\\" + valueName);
            return value != null;
        }

        public static void WriteString(Hive hive, string subKey, string valueName, string value)
        {
            Store(hive).SetValue(subKey + "\\" + valueName, value);
        }
    }
}
