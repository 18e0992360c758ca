/*
 * Reads the component's runtime type, so the public instance methods it inherits count too. Each
 * match becomes a container tied to that same component, and all of them are gathered into one
 * exposed list.
 */
using System.Linq;
using System.Reflection;
using Entities.Components;

namespace Entities.ExposedDetails.Methods {
    public static class ExposedMethodFactory {
        /// <summary>The component's parameterless methods marked [ExposedMethod].</summary>
        public static IExposedList<ExposedMethodContainer<EntityComponent>> GetMethods(EntityComponent component) =>
            new ExposedList<ExposedMethodContainer<EntityComponent>>(component.GetType()
                .GetMethods(BindingFlags.Instance | BindingFlags.Public)
                .Where(m => m.GetParameters().Length == 0 && m.GetCustomAttribute<ExposedMethodAttribute>() != null)
                .Select(m => new ExposedMethodContainer<EntityComponent>(component, m)));
    }
}
