namespace StudioRuntimes.Utilities
{
    /// <summary>Kinds of scene elements in the outliner; the other spellings the code uses are the same values.</summary>
    public enum SceneElementType
    {
        NONE,
        ACTOR,
        Actor = ACTOR,
        CHARACTER,
        Character = CHARACTER,
        ImportedCharacter = CHARACTER,
        CLIP,
        Clip = CLIP,
        ClipSimple = CLIP,
        RecordedClip = CLIP,
        ClipFolder,
        CLIP_FOLDER = ClipFolder,
        COIL,
        CoilPro = COIL,
        COIL_PRO = COIL,
        ENTITY,
        Generic = ENTITY,
        GenericEntity = ENTITY,
        LIVE,
        LiveInput = LIVE,
        LIVE_INPUT = LIVE,
        GUIDED,
        GUIDED_ACTOR = GUIDED,
        Action = LIVE,
    }
}
