// Stand-in for the Windows registry key (HKCU\Software\Jalvorix\Studio) the runtime keeps small values in (the signed-in
// user's refresh token): a JSON file of names and values, by default in the user's local application data.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace StudioRuntimes.Utilities
{
    /// <summary>
    /// Each call reads the whole JSON file under this instance's lock, and a change rewrites all of
    /// it; a missing file reads as empty, so GetValue gives null.
    /// </summary>
    public class RegistryStore
    {
        private readonly string _filePath;
        private readonly object _lock = new object();

        public RegistryStore(string filePath = null)
        {
            _filePath = filePath ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Jalvorix", "Studio", "registry.json");
        }

        public string GetValue(string name)
        {
            lock (_lock)
                return Read().TryGetValue(name, out string value) ? value : null;
        }

        public void SetValue(string name, string value)
        {
            lock (_lock)
            {
                Dictionary<string, string> values = Read();
                values[name] = value;
                Write(values);
            }
        }

        public void DeleteValue(string name)
        {
            lock (_lock)
            {
                Dictionary<string, string> values = Read();
                if (values.Remove(name))
                    Write(values);
            }
        }

        private Dictionary<string, string> Read() =>
            File.Exists(_filePath) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(_filePath)) ?? new Dictionary<string, string>()
                : new Dictionary<string, string>();

        private void Write(Dictionary<string, string> values)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath));
            File.WriteAllText(_filePath, JsonConvert.SerializeObject(values, Formatting.Indented));
        }
    }
}
