namespace StudioRuntimes.Presets
{
    /// <summary>A preset with its data.</summary>
    public interface IStudioPreset<T> : IStudioPreset
    {
        T PresetData { get; }
    }
}
