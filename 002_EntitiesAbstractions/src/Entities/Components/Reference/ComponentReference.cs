using System;
using System.Linq;
using Entities.Persistence.IWorld;
using Newtonsoft.Json;

namespace Entities.Components.Reference {
    /// <summary>A reference to a component of type T by its id; resolved against the world it is in.</summary>
    public class ComponentReference<T> : IComponentReference where T : EntityComponent {
        public Guid componentGuid;
        [NonSerialized] private T _component;

        public ComponentReference() { }

        public ComponentReference(T component) {
            Set(component);
        }

        [JsonIgnore] public T component { get => _component; set => Set(value); }
        [JsonIgnore] public EntityComponent BaseComponent => _component;
        [JsonIgnore] public bool IsValid => _component != null;

        public void Set(T target) {
            _component = target;
            componentGuid = target?.guid ?? Guid.Empty;
        }

        /// <summary>Finds the referenced component in a world (after the world was read).</summary>
        public void Resolve(IWorldOfEntities world) {
            _component = componentGuid == Guid.Empty ? null : world?.GetComponents<T>().FirstOrDefault(c => c.guid == componentGuid);
        }
    }
}
