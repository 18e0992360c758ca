using GarmeDor.models;
using Newtonsoft.Json;

namespace StudioRuntimes.Presets
{
    /// <summary>A team preset kept by the team API; its data is JSON.</summary>
    public class StudioPreset : IStudioPreset<string>, ICustomPreset
    {
        public RmpPreset preset { get; }

        public StudioPreset(RmpPreset preset)
        {
            this.preset = preset;
        }

        /// <summary>The preset as the kind its type names, so its data reads as that kind's data.</summary>
        public static StudioPreset Create(RmpPreset preset) => Managers.PresetsManager.ToStudioPresetType(preset.PresetType) switch
        {
            StudioPresetType.ACTOR_PROFILE => new ActorProfileStudioPreset(preset),
            StudioPresetType.EXPORT_OPTIONS => new ExportOptionsStudioPreset(preset),
            StudioPresetType.FACE_FILTERS => new FaceFiltersStudioPreset(preset),
            _ => new StudioPreset(preset),
        };

        public StudioPresetType PresetType => Managers.PresetsManager.ToStudioPresetType(preset.PresetType);
        public string PresetTypeName => PresetType switch
        {
            StudioPresetType.ACTOR_PROFILE => "actor profile",
            StudioPresetType.EXPORT_OPTIONS => "export options",
            StudioPresetType.FACE_FILTERS => "face filters",
            _ => PresetType.ToString(),
        };
        public bool CanBeModified => true;
        public string PresetName => preset.name;
        public string PresetData => preset.preset_data;
        public GarmeDor.models.ValueObjects.UserId CreatedBy => preset.created_by;
        public long CreatedAt => preset.created_at;

        private (string json, object data) _read;

        /// <summary>The preset's data, read once for each stored version: an editor changing it works on the same object until the preset is saved again.</summary>
        public T GetData<T>()
        {
            if (_read.json != preset.preset_data || _read.data is not T)
                _read = (preset.preset_data, JsonConvert.DeserializeObject<T>(preset.preset_data));
            return (T)_read.data;
        }
    }
}
