/*
 * Maps scene elements to outliner kinds by runtime type and entity type, and decides deletability
 * from that kind and the active scene's recording state. It also maps kinds to outliner sections.
 * The element overload of CanBeDeleted chains GetSceneElementType into the kind overload, so
 * anything classified NONE cannot be deleted.
 */
using Entities;
using Entities.Animation;
using Entities.Animation.Actions.LiveActions;
using Entities.Animation.ClipPlayer;
using Entities.Components.LiveInput;
using Entities.Helper;
using EntityTypes.Enums;

namespace StudioRuntimes.Utilities
{
    /// <summary>What kind of outliner element a scene element is, and whether the scene lets it be deleted now.</summary>
    public static class StudioSceneHelper
    {
        public static SceneElementType GetSceneElementType(this ISceneElement sceneElement)
        {
            // Cases are tried in order, so an element matching more than one pattern gets the
            // earlier kind.
            switch (sceneElement)
            {
                case StudioFolder _:
                    return SceneElementType.ClipFolder;
                case IClipPlayer _:
                case BaseClip _:
                    return SceneElementType.CLIP;
                case BaseLiveAction _:
                    return SceneElementType.LIVE;
                case Entity entity:
                    // Every entity type other than the three listed becomes ENTITY, unless a live
                    // input component sits under its root. Such an entity gets NONE, which also
                    // makes it non-deletable.
                    switch (entity.GetEntityType())
                    {
                        case EntityType.Actor: return SceneElementType.ACTOR;
                        case EntityType.Character: return SceneElementType.CHARACTER;
                        case EntityType.CoilPro: return SceneElementType.COIL;
                        default: return entity.root.GetComponentInChildren<BaseLiveInputComponent>() == null ? SceneElementType.ENTITY : SceneElementType.NONE; // a device's entity shows as its live input
                    }
                default:
                    return SceneElementType.NONE;
            }
        }

        /// <summary>Nothing is deleted while a take records, nor without an open scene.</summary>
        public static bool CanBeDeleted(this SceneElementType sceneElementType, IStudioScene activeScene)
        {
            // Without an open scene, or for an unclassified element, deletion is refused.
            if (activeScene == null || sceneElementType == SceneElementType.NONE)
                return false;
            // Comparing with true treats a missing animator controller as not recording. For
            // example, a null controller gives null != true, so deletion is allowed.
            return activeScene.worldAnimatorController?.isRecording != true;
        }

        public static bool CanBeDeleted(this ISceneElement sceneElement, IStudioScene activeScene) =>
            sceneElement != null && sceneElement.GetSceneElementType().CanBeDeleted(activeScene);

        /// <summary>The outliner section that lists elements of this kind, whose fold state the player prefs keep.</summary>
        public static CollapsibleSections GetCollapsibleSection(this SceneElementType sceneElementType)
        {
            switch (sceneElementType)
            {
                // ACTOR goes to the entities section, not a section named for actors.
                case SceneElementType.ACTOR: return CollapsibleSections.OUTLINER_ENTITIES;
                case SceneElementType.CHARACTER: return CollapsibleSections.OUTLINER_CHARACTERS;
                case SceneElementType.LIVE: return CollapsibleSections.OUTLINER_LIVE_INPUTS;
                case SceneElementType.CLIP:
                case SceneElementType.ClipFolder: return CollapsibleSections.OUTLINER_CLIPS;
                case SceneElementType.COIL: return CollapsibleSections.OUTLINER_GLOBAL_POS;
                // ENTITY, GUIDED and NONE all land in the generic entities section.
                default: return CollapsibleSections.OUTLINER_GENERIC_ENTITIES;
            }
        }
    }
}
