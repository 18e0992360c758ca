using Entities.Animation.Constraints;
using GarmeDor.models;

namespace StudioRuntimes.Presets
{
    /// <summary>A team preset of face filters: its JSON data read as FaceCorrectionConfiguration.</summary>
    public class FaceFiltersStudioPreset : StudioPreset, IFaceFiltersPreset
    {
        public FaceFiltersStudioPreset(RmpPreset preset) : base(preset)
        {
        }

        FaceCorrectionConfiguration IStudioPreset<FaceCorrectionConfiguration>.PresetData => GetData<FaceCorrectionConfiguration>();
    }
}
