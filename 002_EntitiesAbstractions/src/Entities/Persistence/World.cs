using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Helper;
using EntityTypes.Enums;

namespace Entities.Persistence {
    /// <summary>The world of a scene: its entities and the queries the program asks of them.</summary>
    public partial class World : WorldBase, IDisposable {
        /// <summary>Spacing between actors placed by <see cref="GetFreeNewtonPosition"/>, in metres.</summary>
        public const float NEWTON_SPACING = 1f;

        public event EventHandler onWorldUpdated;

        public World(string name = null) : base(name) {
            _ = animation; // from now on, the devices that come into the world get their live actions
        }

        /// <summary>Dispatches what is queued, then tells listeners that the world has been updated.</summary>
        public void FireCurrentEventQueue() {
            FireQueuedEvents();
            onWorldUpdated?.Invoke(this, EventArgs.Empty);
        }

        public List<Entity> GetActors() => RootEntities.Where(e => EntityTypeHelper.GetEntityType(e) == EntityType.Actor).ToList();

        public List<Entity> GetCharacters() => RootEntities.Where(e => EntityTypeHelper.GetEntityType(e) == EntityType.Character).ToList();

        /// <summary>The first point on the floor, going along X from the origin, with no actor within half the spacing.</summary>
        public Vector3 GetFreeNewtonPosition() {
            var taken = GetComponents<NewtonComponent>().Select(n => n.entity.root.transform.position).ToList();
            for (var i = 0; ; i++) {
                var candidate = new Vector3(i * NEWTON_SPACING, 0f, 0f);
                if (taken.All(p => Vector2.Distance(new Vector2(p.X, p.Z), new Vector2(candidate.X, candidate.Z)) >= NEWTON_SPACING / 2f))
                    return candidate;
            }
        }

        public void Dispose() {
            foreach (var root in RootEntities.ToList())
                Remove(root);
        }
    }
}
