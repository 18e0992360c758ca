/*
 * A store of presets grouped by preset type: every query, limit and count takes the type, adding
 * takes a name and an untyped data object, and updating or deleting works on a preset already
 * returned by the store.
 */
using System.Threading.Tasks;
using Entities.Abstractions.Generics;
using StudioRuntimes.Presets;

namespace StudioRuntimes.Managers
{
    /// <summary>The selected team's presets (actor profiles, export options, face filters).</summary>
    public interface IPresetsManager
    {
        EventList<IStudioPreset> GetPresets(StudioPresetType presetType);
        bool HasCustomPresets(StudioPresetType presetType);
        bool HasCustomPresetsAccess(StudioPresetType presetType);
        bool HasReachedCustomPresetsLimit(StudioPresetType presetType);
        bool CanAddCustomPreset(StudioPresetType presetType);
        int GetCustomPresetsLimit(StudioPresetType presetType);
        int GetCustomPresetsCount(StudioPresetType presetType);
        Task<IStudioPreset> AddPreset(StudioPresetType presetType, string presetName, object presetData);
        Task UpdatePreset(IStudioPreset preset, object presetData);
        Task DeletePreset(IStudioPreset preset);
    }
}
