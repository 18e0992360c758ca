/*
 * An entity holds a name, a link to its parent, a list of children and a list of components, and
 * every constructor gives it a transform. SetParent is where the parent/child link is changed on
 * both sides. AddChild calls SetParent, and SetParent refuses any move that would create a cycle.
 * Only a root stores its world; any other entity asks its root. The component queries that cover
 * descendants all use GetHierarchy, a depth-first walk that starts with the entity itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entities.Abstractions.Generics;
using Entities.Components;
using Entities.Persistence.IWorld;

namespace Entities {
    /// <summary>A node of the scene: a name, a place in the hierarchy, and the components that give it meaning.</summary>
    public class Entity : ISceneElement {
        private string _name;
        private Entity _parent;
        /// <summary>
        /// The world getter reads this field only while the entity is a root, and SetParent clears
        /// it when a root gains a parent.
        /// </summary>
        private IWorldOfEntities _world;

        public Guid guid { get; internal set; }
        /// <summary>
        /// SetParent updates this list and the child's _parent together, and AddChild goes through
        /// SetParent.
        /// </summary>
        public EventList<Entity> children { get; } = new EventList<Entity>();
        public EventList<EntityComponent> components { get; } = new EventList<EntityComponent>();
        /// <summary>
        /// Set once in a constructor. AddComponent rejects a second TransformComponent, and
        /// RemoveComponent refuses to remove this one.
        /// </summary>
        public TransformComponent transform { get; private set; }
        public bool isLive { get; set; }

        public event EventHandler<string> onEntityRenamed;
        public event EventHandler<Entity> onParentChanged;

        public Entity(string name) : this(name, Guid.NewGuid()) { }

        public Entity(string name, Guid guid) {
            _name = name;
            this.guid = guid;
            // The transform is still null at this point, so AddComponent's duplicate-transform
            // check lets this first add through.
            transform = AddComponent<TransformComponent>();
        }

        /// <summary>An entity read back with its saved components (its saved transform among them).</summary>
        internal Entity(string name, Guid guid, IEnumerable<EntityComponent> savedComponents) {
            _name = name;
            this.guid = guid;
            foreach (var component in savedComponents) {
                component.entity = this;
                components.Add(component);
                // Saved components are added straight to the list and skip AddComponent's check.
                // Only the first saved transform becomes the transform; any later one stays as an
                // ordinary component.
                if (component is TransformComponent savedTransform && transform == null)
                    transform = savedTransform;
            }
            // When the saved list held no transform, a new one is added; the transform is still
            // null here, so the check passes.
            transform ??= AddComponent<TransformComponent>();
        }

        public string name {
            get => _name;
            set => Rename(value);
        }

        public Entity parent => _parent;
        /// <summary>
        /// Recurses up the parent chain: for A → B → C, C.root is A.
        /// </summary>
        public Entity root => _parent == null ? this : _parent.root;
        public int childCount => children.Count;

        /// <summary>The world this entity's root was added to, or null.</summary>
        public IWorldOfEntities world {
            // A non-root reports its root's world, so an entity moved under another tree sees that
            // tree's world without storing it.
            get => _parent == null ? _world : root.world;
            internal set => _world = value;
        }

        public bool IsRoot() => _parent == null;

        public Entity GetChild(int index) => children[index];

        public void Rename(string newName) {
            // Setting the same name returns early, so onEntityRenamed fires only on a real change.
            if (_name == newName)
                return;
            _name = newName;
            onEntityRenamed?.Invoke(this, newName);
        }

        /// <summary>
        /// Walks every ancestor, not only the direct parent; it returns false when other is this
        /// entity itself.
        /// </summary>
        public bool IsChildOf(Entity other) {
            for (var p = _parent; p != null; p = p._parent)
                if (p == other)
                    return true;
            return false;
        }

        public void SetParent(Entity newParent) {
            if (newParent == _parent)
                return;
            // Prevents cycles. If A is B's parent, A.SetParent(B) throws because B.IsChildOf(A) is
            // true.
            if (newParent == this || (newParent != null && newParent.IsChildOf(this)))
                throw new InvalidOperationException($"Entity '{name}' cannot be parented under its own descendant.");
            // Only a root that has a world is affected. An entity later made a root with
            // SetParent(null) keeps a null _world until the internal world setter assigns one.
            if (_parent == null && newParent != null && _world != null) {
                // A root moved under another entity leaves its world's roots; it is in its new root's world now.
                _world.RootEntities.Remove(this);
                _world = null;
            }
            // The entity is taken out of the old parent's children before _parent changes, then
            // added to the new one, so it appears in exactly one list.
            _parent?.children.Remove(this);
            _parent = newParent;
            newParent?.children.Add(this);
            // Fires after both lists are updated; a null argument means the entity is now a root.
            onParentChanged?.Invoke(this, newParent);
        }

        public void AddChild(Entity child) => child.SetParent(this);

        public T AddComponent<T>() where T : EntityComponent, new() => (T)AddComponent(new T());

        public EntityComponent AddComponent(Type type) => AddComponent((EntityComponent)Activator.CreateInstance(type));

        public EntityComponent AddComponent(EntityComponent component) {
            if (component is TransformComponent && transform != null)
                throw new InvalidOperationException($"Entity '{name}' already has a transform.");
            component.entity = this;
            components.Add(component);
            return component;
        }

        public T AddComponentIfNotExist<T>() where T : EntityComponent, new() =>
            TryGetComponent<T>(out var existing) ? existing : AddComponent<T>();

        public bool RemoveComponent(EntityComponent component) {
            if (component == transform || !components.Remove(component))
                return false;
            component.entity = null;
            return true;
        }

        /// <summary>
        /// OfType lets T be an interface or base class. The first match is returned, or default
        /// when none matches.
        /// </summary>
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public EntityComponent GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);

        /// <summary>
        /// Reports false when GetComponent&lt;T&gt; finds nothing, by checking the result against
        /// null.
        /// </summary>
        public bool TryGetComponent<T>(out T component) {
            component = GetComponent<T>();
            return component != null;
        }

        public List<T> GetComponents<T>() => components.OfType<T>().ToList();

        /// <summary>
        /// GetComponent&lt;T&gt; already matches interfaces, so this and the Try form below just
        /// forward to it.
        /// </summary>
        public T GetComponentWithInterface<T>() => GetComponent<T>();

        public bool TryGetComponentWithInterface<T>(out T component) => TryGetComponent(out component);

        /// <summary>This entity first, then its descendants depth first.</summary>
        public IEnumerable<Entity> GetHierarchy() {
            // A recursive pre-order walk: A with children B (which has child C) and D yields A, B,
            // C, D.
            yield return this;
            foreach (var child in children)
                foreach (var e in child.GetHierarchy())
                    yield return e;
        }

        /// <summary>
        /// The first non-null result in pre-order wins, so this entity's own component comes before
        /// its children's.
        /// </summary>
        public T GetComponentInChildren<T>() => GetHierarchy().Select(e => e.GetComponent<T>()).FirstOrDefault(c => c != null);

        public bool TryGetComponentInChildren<T>(out T component) {
            component = GetComponentInChildren<T>();
            return component != null;
        }

        /// <summary>
        /// The result includes this entity's own components, followed by its descendants' in
        /// pre-order.
        /// </summary>
        public T[] GetComponentsInChildren<T>() => GetHierarchy().SelectMany(e => e.components.OfType<T>()).ToArray();

        /// <summary>
        /// Returns this entity when its guid matches; returns null when nothing in the hierarchy
        /// matches.
        /// </summary>
        public Entity FindInChildren(Guid id) => GetHierarchy().FirstOrDefault(e => e.guid == id);

        public override string ToString() => name;
    }
}
