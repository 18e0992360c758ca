using Newtonsoft.Json.Linq;

namespace StudioRuntimes.Presets
{
    /// <summary>Comparisons of preset data.</summary>
    public static class PresetsHelper
    {
        /// <summary>Whether the preset already holds this data (stored presets keep it as JSON, so both sides are compared as JSON).</summary>
        public static bool PresetDataEquals(IStudioPreset preset, object presetData)
        {
            object stored = preset?.GetType().GetProperty("PresetData")?.GetValue(preset);
            return JToken.DeepEquals(ToJson(stored), ToJson(presetData));
        }

        private static JToken ToJson(object data) => data switch
        {
            null => JValue.CreateNull(),
            string json => JToken.Parse(json),
            _ => JToken.FromObject(data),
        };
    }
}
