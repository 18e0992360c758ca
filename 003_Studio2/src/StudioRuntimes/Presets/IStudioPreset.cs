namespace StudioRuntimes.Presets
{
    /// <summary>A named preset; default presets cannot be modified.</summary>
    public interface IStudioPreset
    {
        StudioPresetType PresetType { get; }
        string PresetTypeName { get; }
        bool CanBeModified { get; }
        string PresetName { get; }
    }
}
