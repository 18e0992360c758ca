using Entities.Animation.Constraints;

namespace StudioRuntimes.Presets
{
    /// <summary>A preset of the face capture corrections (filters) applied to the selected face input.</summary>
    public interface IFaceFiltersPreset : IStudioPreset<FaceCorrectionConfiguration>
    {
    }
}
