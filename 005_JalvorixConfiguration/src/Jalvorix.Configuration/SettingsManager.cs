/*
 * Holds one process-wide JSON settings tree and reads values from it by dotted or colon-separated
 * paths. AddFile reads a file's text and passes it to AddJson. The first JSON added becomes the
 * root, and each later one is merged into it. Clear drops the tree, so reads return their defaults
 * until JSON is added again.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Jalvorix.Configuration
{
    public class SettingsManager : ISettings
    {
        /// <summary>
        /// Either character separates path segments, so "Db.Conn" and "Db:Conn" resolve the same.
        /// </summary>
        private static readonly char[] ObjectDelimiters = { '.', ':' };

        private JObject _settingsObject;

        private static readonly SettingsManager Instance = new SettingsManager();

        private SettingsManager()
        {
        }

        public static ISettings Current => Instance;

        public TValue GetValue<TValue>(string key, TValue defaultValue = default(TValue))
        {
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentNullException(nameof(key));

            return GetValue(_settingsObject, key, defaultValue);
        }

        public static void AddFile(string settingsFilePath, bool optional = true)
        {
            // A missing optional file is skipped, while a missing required file throws with the
            // path as the message.
            if (!File.Exists(settingsFilePath))
            {
                if (optional)
                    return;

                throw new FileNotFoundException(settingsFilePath);
            }

            using (var fileStream = File.OpenRead(settingsFilePath))
            {
                using (var streamReader = new StreamReader(fileStream))
                {
                    var json = streamReader.ReadToEnd();
                    AddJson(json);
                }
            }
        }

        public static void AddJson(string json)
        {
           
            if (Instance._settingsObject == null)
            {
                Instance._settingsObject = JObject.Parse(json);
                return;
            }

            // Values from the new JSON replace earlier ones at the same path, and Union combines
            // arrays, skipping items already present.
            Instance._settingsObject.Merge(JObject.Parse(json), new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Union });
        
      }

        public void Clear()
        {
            Instance._settingsObject = null;
            
        }

        private TValue GetValue<TValue>(JObject jObject, string key, TValue defaultValue = default(TValue))
        {
            if (jObject == null)
                return defaultValue;

            // Only the first delimiter splits the key, so "A.B:C" looks up "A" and then recurses
            // with "B:C".
            int indexOfObjectDelimiter = key.IndexOfAny(ObjectDelimiters);

            if (indexOfObjectDelimiter == -1)
                return jObject.ContainsKey(key) ? jObject.Value<TValue>(key) : defaultValue;

            var firstKey = key.Substring(0, indexOfObjectDelimiter);
            return jObject.ContainsKey(firstKey)
                ? GetValue(jObject.Value<JObject>(firstKey), key.Substring(indexOfObjectDelimiter + 1), defaultValue)
                : defaultValue;
        }
    }
}
