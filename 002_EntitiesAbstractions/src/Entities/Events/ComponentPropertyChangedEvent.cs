using System;
using Entities.Components;

namespace Entities.Events {
    /// <summary>A registered property of a component changed; Key is the id its registration returned.</summary>
    public class ComponentPropertyChangedEvent : EventArgs {
        public int Key { get; }
        public EntityComponent Component { get; }
        public string PropertyName { get; }

        public ComponentPropertyChangedEvent(int key, EntityComponent component, string propertyName) {
            Key = key;
            Component = component;
            PropertyName = propertyName;
        }
    }
}
