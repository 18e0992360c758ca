using System;
using System.Reflection;
using Entities.Components;

namespace Entities.Enumerators {
    /// <summary>A component method marked [ExposedMethod], run on an entity through that entity's component of its type.</summary>
    public class EntityMethod {
        private readonly MethodInfo _method;

        /// <summary>"Component.Method", e.g. "CoilProComponent.ResetResidualVolume".</summary>
        public string Name { get; }

        public EntityMethod(MethodInfo method) {
            _method = method;
            Name = method.DeclaringType.Name + "." + method.Name;
        }

        /// <summary>Runs the method on the entity's component of the method's type (the first one in its hierarchy).</summary>
        public void Execute(Entity entity) {
            var component = Array.Find(entity.GetComponentsInChildren<EntityComponent>(), _method.DeclaringType.IsInstanceOfType)
                            ?? throw new InvalidOperationException($"'{entity.name}' has no {_method.DeclaringType.Name} to run {_method.Name} on.");
            _method.Invoke(component, null);
        }
    }
}
