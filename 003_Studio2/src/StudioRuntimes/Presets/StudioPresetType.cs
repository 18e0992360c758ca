using System.ComponentModel;

namespace StudioRuntimes.Presets
{
    /// <summary>Kinds of presets; the other spellings the code uses are the same values (each named for the user as the value is).</summary>
    public enum StudioPresetType
    {
        [Description("actor profile")] ACTOR_PROFILE,
        [Description("actor profile")] ACTOR_PROFILE_PRESET = ACTOR_PROFILE,
        [Description("actor profile")] Actor = ACTOR_PROFILE,
        [Description("export options")] EXPORT_OPTIONS,
        [Description("export options")] Export = EXPORT_OPTIONS,
        [Description("export options")] ExportOptions = EXPORT_OPTIONS,
        [Description("face filters")] FACE_FILTERS,
        [Description("face filters")] FaceFilters = FACE_FILTERS,
        [Description("face filters")] FaceAccessor = FACE_FILTERS,
        BVH_IMPORT,
        CSV_IMPORT,
    }
}
