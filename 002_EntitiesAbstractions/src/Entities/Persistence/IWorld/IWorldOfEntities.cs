using System;
using System.Collections.Generic;
using Entities.Abstractions.Generics;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Events;

namespace Entities.Persistence.IWorld {
    /// <summary>The entities of a scene: added, removed, found, and watched for property changes.</summary>
    public interface IWorldOfEntities {
        string Name { get; }
        EventList<Entity> RootEntities { get; }
        IReadOnlyList<Entity> Entities { get; }

        event EventHandler<Entity> onEntityAdded;
        event EventHandler<Entity> onEntityRemoved;
        event EventHandler<ComponentPropertyChangedEvent> OnComponentPropertyValueChanged;

        void Add(Entity entity);
        void AddEntityAsRoot(Entity entity);
        bool Remove(Entity entity);
        Entity FindEntity(Guid guid);
        T[] GetComponents<T>();
        CoilProComponent GetCoilPro();

        /// <summary>Watches one property of one component; returns the key its change events carry.</summary>
        int RegisterComponentPropertyValueChange(EntityComponent component, string propertyName);
        void UnRegisterComponentPropertyValueChange(int key);
        void NotifyComponentPropertyValueChanged(EntityComponent component, string propertyName);

        T As<T>() where T : class, IWorldOfEntities;
    }
}
