using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Entities.Abstractions.Generics;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Events;
using Entities.Persistence.IWorld;

namespace Entities.Persistence {
    /// <summary>A set of root entities with their hierarchies, lookups, and the registry of watched component
    /// properties. Property changes are queued and dispatched in order, so a handler that changes another
    /// property does not re-enter the dispatch.</summary>
    public class WorldBase : IWorld.IWorld {
        private readonly Dictionary<int, (EntityComponent component, string propertyName)> _registrations = new();
        private readonly Queue<(EntityComponent component, string propertyName)> _eventQueue = new();
        private int _nextRegistrationKey = 1;
        private bool _isFiringEvents;

        public string Name { get; set; }
        public EventList<Entity> RootEntities { get; } = new EventList<Entity>();

        /// <summary>Every entity of the world, each root followed by its descendants.</summary>
        public IReadOnlyList<Entity> Entities => RootEntities.SelectMany(r => r.GetHierarchy()).ToList();

        public event EventHandler<Entity> onEntityAdded;
        public event EventHandler<Entity> onEntityRemoved;
        public event EventHandler<ComponentPropertyChangedEvent> OnComponentPropertyValueChanged;

        public WorldBase(string name = null) {
            Name = name;
        }

        /// <summary>Adds an entity: a child is already in the world through its root; a parentless one becomes a root.</summary>
        public void Add(Entity entity) {
            if (entity.parent != null) {
                if (entity.root.world != this)
                    AddEntityAsRoot(entity.root);
                return;
            }
            AddEntityAsRoot(entity);
        }

        public void AddEntityAsRoot(Entity entity) {
            if (RootEntities.Contains(entity))
                return;
            entity.SetParent(null);
            entity.world?.Remove(entity);
            entity.world = this;
            onEntityAdded?.Invoke(this, entity); // the world's live actions for the entity's devices first, so those who see the root find them
            RootEntities.Add(entity);
        }

        /// <summary>Removes a root (and its hierarchy) from the world; a child stays with its root.</summary>
        public bool Remove(Entity entity) {
            if (entity == null || entity.parent != null || entity.world != this || !RootEntities.Remove(entity))
                return false;
            entity.world = null;
            onEntityRemoved?.Invoke(this, entity);
            return true;
        }

        public Entity FindEntity(Guid guid) {
            foreach (var root in RootEntities) {
                var found = root.FindInChildren(guid);
                if (found != null)
                    return found;
            }
            return null;
        }

        public T[] GetComponents<T>() => RootEntities.SelectMany(r => r.GetComponentsInChildren<T>()).ToArray();

        public CoilProComponent GetCoilPro() => GetComponents<CoilProComponent>().FirstOrDefault();

        public EntityComponent FindComponent(Guid componentGuid) =>
            Entities.SelectMany(e => e.components).FirstOrDefault(c => c.guid == componentGuid);

        public int RegisterComponentPropertyValueChange(EntityComponent component, string propertyName) {
            var key = _nextRegistrationKey++;
            _registrations[key] = (component, propertyName);
            return key;
        }

        public void UnRegisterComponentPropertyValueChange(int key) {
            _registrations.Remove(key);
        }

        public void NotifyComponentPropertyValueChanged(EntityComponent component, string propertyName) {
            _eventQueue.Enqueue((component, propertyName));
            if (!_isFiringEvents)
                FireQueuedEvents();
        }

        /// <summary>Dispatches the queued property changes to the registrations that watch them.</summary>
        protected void FireQueuedEvents() {
            _isFiringEvents = true;
            try {
                while (_eventQueue.Count > 0) {
                    var (component, propertyName) = _eventQueue.Dequeue();
                    var keys = _registrations.Where(r => r.Value.component == component && r.Value.propertyName == propertyName)
                        .Select(r => r.Key).ToList();
                    foreach (var key in keys)
                        OnComponentPropertyValueChanged?.Invoke(this, new ComponentPropertyChangedEvent(key, component, propertyName));
                }
            }
            finally {
                _isFiringEvents = false;
            }
        }

        /// <summary>Run once the world was read: components that keep references by id resolve them here.</summary>
        public virtual void OnDeserialize() {
            foreach (var component in Entities.SelectMany(e => e.components).OfType<IDeserializationCallback>().ToList())
                component.OnDeserialization(this);
        }

        public T As<T>() where T : class, IWorldOfEntities => this as T;
    }
}
