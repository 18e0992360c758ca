using System.Collections.Generic;
using System.Threading.Tasks;
using StudioRuntimes.Presets;

namespace StudioRuntimes.Managers
{
    /// <summary>The selected team's presets (actor profiles, export and streaming settings).</summary>
    public interface IPresetsManager
    {
        List<IStudioPreset> GetPresets(StudioPresetType presetType);
        bool HasCustomPresets(StudioPresetType presetType);
        bool HasCustomPresetsAccess();
        bool HasReachedCustomPresetsLimit(StudioPresetType presetType);
        bool CanAddCustomPreset(StudioPresetType presetType);
        int GetCustomPresetsLimit();
        int GetCustomPresetsCount(StudioPresetType presetType);
        Task<bool> AddPreset(IStudioPreset preset);
        Task<bool> UpdatePreset(IStudioPreset preset);
        Task<bool> DeletePreset(IStudioPreset preset);
    }
}
