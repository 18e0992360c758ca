/*
 * Classifies an entity by asking its root for three marker components in turn and returning the
 * type tied to the first one found, with Generic when none is present.
 */
using Entities.Components;
using Entities.Components.LiveInput;
using EntityTypes.Enums;

namespace Entities.Helper {
    public static class EntityTypeHelper {
        /// <summary>What an entity is, read from the components of its root.</summary>
        public static EntityType GetEntityType(this Entity entity) {
            var root = entity.root;
            // The order of the checks settles overlaps: a root with both a NewtonComponent and a
            // HumanoidComponent reads as Actor, never Character.
            if (root.GetComponentInChildren<NewtonComponent>() != null)
                return EntityType.Actor;
            if (root.GetComponentInChildren<CoilProComponent>() != null)
                return EntityType.CoilPro;
            if (root.GetComponentInChildren<HumanoidComponent>() != null)
                return EntityType.Character;
            return EntityType.Generic;
        }
    }
}
