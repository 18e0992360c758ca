using Entities.Components;
using Entities.Components.Animation;

namespace Entities.Animation.AnimatablePaths {
    /// <summary>Where an animated value lives under an animatable: an entity of its hierarchy, one of that entity's
    /// components and, optionally, a property path in it ("localPosition.x", "isLocked"). As text it is the curve path:
    /// "entityGuid/property" for the transform (as recorded curves name it), "entityGuid/ComponentName:property" otherwise.</summary>
    public class AnimatablePath {
        public const char COMPONENT_SEPARATOR = ':';

        public AnimatableComponent animatable { get; }
        public EntityComponent component { get; }
        public string propertyPath { get; }
        public AnimatableProperty targetProperty => new AnimatableProperty(component, propertyPath);

        public AnimatablePath(AnimatableComponent animatable, EntityComponent component, string propertyPath = null) {
            this.animatable = animatable;
            this.component = component;
            this.propertyPath = propertyPath;
        }

        public override string ToString() {
            var entityGuid = component.entity.guid + "/";
            if (component is TransformComponent) return entityGuid + propertyPath;
            return entityGuid + component.Name + (string.IsNullOrEmpty(propertyPath) ? "" : COMPONENT_SEPARATOR + propertyPath);
        }
    }
}
