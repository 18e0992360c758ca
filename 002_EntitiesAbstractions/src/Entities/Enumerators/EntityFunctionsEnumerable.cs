/*
 * Scans the assembly that declares EntityComponent for concrete, non-generic component types in
 * name order. It wraps each public, parameterless instance method that a type declares itself and
 * marks with ExposedMethodAttribute. Because of DeclaredOnly, a method inherited from a base class
 * is not listed. The whole reflection scan runs again on every enumeration.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Entities.Components;
using Entities.ExposedDetails.Methods;

namespace Entities.Enumerators {
    /// <summary>What can be run on a selected entity: every parameterless method marked [ExposedMethod] of every component type.</summary>
    public class EntityFunctionsEnumerable : IEnumerable<EntityMethod> {
        public IEnumerator<EntityMethod> GetEnumerator() =>
            typeof(EntityComponent).Assembly.GetTypes()
                .Where(t => typeof(EntityComponent).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericType)
                .OrderBy(t => t.Name)
                .SelectMany(t => t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                .Where(m => m.GetParameters().Length == 0 && m.GetCustomAttribute<ExposedMethodAttribute>() != null)
                .Select(m => new EntityMethod(m)).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
