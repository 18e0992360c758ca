/*
 * Lets an entity's pre-order hierarchy be used with foreach. Each enumeration starts a new
 * GetHierarchy walk, so it reflects the tree as it is at that moment.
 */
using System.Collections;
using System.Collections.Generic;

namespace Entities.Enumerators {
    /// <summary>An entity and all its descendants, depth first.</summary>
    public class AllEntitiesInHierarchyEnumerable : IEnumerable<Entity> {
        private readonly Entity _root;

        public AllEntitiesInHierarchyEnumerable(Entity root) {
            _root = root;
        }

        public IEnumerator<Entity> GetEnumerator() => _root.GetHierarchy().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
