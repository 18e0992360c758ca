/*
 * Filters a world's components by a type chosen at run time. Each enumeration asks the world again
 * for its EntityComponents, and IsInstanceOfType keeps subclasses of the given type as well.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Entities.Components;
using Entities.Persistence.IWorld;

namespace Entities.Enumerators {
    /// <summary>The components of a world that are of a given type (or derive from it).</summary>
    public class ComponentsOfATypeInWorldEnumerable : IEnumerable<EntityComponent> {
        private readonly IWorldOfEntities _world;
        private readonly Type _type;

        public ComponentsOfATypeInWorldEnumerable(IWorldOfEntities world, Type type) {
            _world = world;
            _type = type;
        }

        public IEnumerator<EntityComponent> GetEnumerator() =>
            _world.GetComponents<EntityComponent>().Where(_type.IsInstanceOfType).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
