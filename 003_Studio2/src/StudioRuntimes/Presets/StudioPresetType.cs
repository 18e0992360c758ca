namespace StudioRuntimes.Presets
{
    /// <summary>Kinds of presets; the other spellings the code uses are the same values.</summary>
    public enum StudioPresetType
    {
        ACTOR_PROFILE,
        ACTOR_PROFILE_PRESET = ACTOR_PROFILE,
        Actor = ACTOR_PROFILE,
        EXPORT_OPTIONS,
        Export = EXPORT_OPTIONS,
        ExportOptions = EXPORT_OPTIONS,
        FACE_FILTERS,
        FaceFilters = FACE_FILTERS,
        FaceAccessor = FACE_FILTERS,
        BVH_IMPORT,
        CSV_IMPORT,
    }
}
