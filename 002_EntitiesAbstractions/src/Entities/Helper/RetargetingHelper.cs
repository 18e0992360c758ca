/*
 * Finds retargeting pairs in both directions. From an actor, it looks on the actor's root for the
 * source component. From a character, it scans every such component in the world for one whose
 * target resolves to that character's root.
 */
using System.Linq;
using Entities.Components;
using Entities.Components.Animation;

namespace Entities.Helper {
    /// <summary>Which actor drives which character: an actor root holds a RetargetedSkinSourceComponent whose
    /// target is the character's humanoid.</summary>
    public static class RetargetingHelper {
        public static bool IsRetargetedToCharacter(this Entity actor, out Entity character, out RetargetedSkinSourceComponent source) {
            source = actor.root.GetComponentInChildren<RetargetedSkinSourceComponent>();
            character = source?.target.component?.entity?.root;
            // A source whose target no longer resolves to an entity counts as no link, so a source
            // is never returned without its character.
            if (character == null)
                source = null;
            return character != null;
        }

        public static bool IsRetargetedToCharacter(this Entity actor, out Entity character) => IsRetargetedToCharacter(actor, out character, out _);

        public static bool IsRetargetedToActor(Entity character, out Entity actor) {
            var root = character.root;
            // A character in no world gives null and false; when several sources aim at the same
            // root, the first one the world returns wins.
            actor = root.world?.GetComponents<RetargetedSkinSourceComponent>()
                .FirstOrDefault(s => s.target.component?.entity?.root == root)?.entity.root;
            return actor != null;
        }
    }
}
