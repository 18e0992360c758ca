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
        COIL,
        CoilPro = COIL,
        ENTITY,
        Generic = ENTITY,
        GenericEntity = ENTITY,
        LIVE,
        LiveInput = LIVE,
        Action,
        GUIDED,
    }
}
