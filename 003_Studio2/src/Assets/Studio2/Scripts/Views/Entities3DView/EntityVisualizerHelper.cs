using Entities;
using Entities.Components.Animation;

namespace Assets.Studio2.Scripts.Views.Entities3DView
{
    public static class EntityVisualizerHelper
    {
        /// <summary>What the camera follows when an entity is picked: the animated actor or character the entity belongs
        /// to (the nearest ancestor with an <see cref="AnimatableComponent"/>), else the entity itself.</summary>
        public static Entity GetEntityToFollow(Entity entity)
        {
            for (var current = entity; current != null; current = current.parent)
            {
                if (current.GetComponent<AnimatableComponent>() != null) return current;
            }
            return entity;
        }
    }
}
