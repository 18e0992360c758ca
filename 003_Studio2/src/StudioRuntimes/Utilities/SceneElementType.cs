/*
 * Names the outliner element kinds, with Description attributes holding the display labels of the
 * canonical members. Because the aliases share values, a switch lists only one name per kind.
 * ToString on such a value may return any of the names that share it.
 */
using System.ComponentModel;

namespace StudioRuntimes.Utilities
{
    /// <summary>Kinds of scene elements in the outliner; the other spellings the code uses are the same values.</summary>
    public enum SceneElementType
    {
        /// <summary>
        /// NONE is value 0, the default of any uninitialized field of this type.
        /// </summary>
        NONE,
        [Description("actor")] ACTOR,
        Actor = ACTOR,
        [Description("character")] CHARACTER,
        Character = CHARACTER,
        ImportedCharacter = CHARACTER,
        [Description("clip")] CLIP,
        Clip = CLIP,
        ClipSimple = CLIP,
        RecordedClip = CLIP,
        [Description("folder")] ClipFolder,
        CLIP_FOLDER = ClipFolder,
        [Description("Coil Pro")] COIL,
        CoilPro = COIL,
        COIL_PRO = COIL,
        [Description("entity")] ENTITY,
        Generic = ENTITY,
        GenericEntity = ENTITY,
        [Description("live input")] LIVE,
        LiveInput = LIVE,
        LIVE_INPUT = LIVE,
        [Description("guided actor")] GUIDED,
        GUIDED_ACTOR = GUIDED,
        /// <summary>
        /// An alias of LIVE, not a kind of its own.
        /// </summary>
        Action = LIVE,
    }
}
