using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Entities.Components;

namespace Entities.Enumerators.Exposed {
    /// <summary>The component types a user may add to an entity: every concrete one but the transform.</summary>
    public class ComponentTypesEnumerator : IEnumerable<Type> {
        public IEnumerator<Type> GetEnumerator() =>
            typeof(EntityComponent).Assembly.GetTypes()
                .Where(t => typeof(EntityComponent).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericType
                            && t != typeof(TransformComponent) && t.GetConstructor(Type.EmptyTypes) != null)
                .OrderBy(t => t.Name).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
