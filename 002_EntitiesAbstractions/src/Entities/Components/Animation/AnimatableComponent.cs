/*
 * Marks an entity as animatable, keeps its viewport visibility states with change reports, and
 * builds AnimatablePath values that pair this animatable with a component and an optional
 * property. ResolvePath parses a curve path of the form guid/component, or guid/component,
 * separator and property, or guid/property for a transform. It searches only this entity's
 * hierarchy and throws ArgumentException when the entity or component is not found.
 */
using System;
using System.Linq;
using Entities.Animation.AnimatablePaths;
using Entities.Extensions;
using Entities.Helper.Enums;

namespace Entities.Components.Animation {
    /// <summary>Marks an entity the timeline can animate, with how it shows in the viewport.</summary>
    public class AnimatableComponent : EntityComponent {
        private EntityVisibilityState _entityVisibilityState = EntityVisibilityState.Default;
        private MeshVisibilityState _humanoidMeshVisibilityState = MeshVisibilityState.FullBody;

        public EntityVisibilityState entityVisibilityState {
            get => _entityVisibilityState;
            set => SetProperty(ref _entityVisibilityState, value, nameof(entityVisibilityState));
        }

        public MeshVisibilityState HumanoidMeshVisibilityState {
            get => _humanoidMeshVisibilityState;
            set => SetProperty(ref _humanoidMeshVisibilityState, value, nameof(HumanoidMeshVisibilityState));
        }

        public bool IsVisible => _entityVisibilityState.IsVisible();

        public AnimatablePath GetPathForComponent(EntityComponent component) => new AnimatablePath(this, component);

        public AnimatablePath GetPathForPropertyInComponent(EntityComponent component, string propertyName) =>
            new AnimatablePath(this, component, propertyName);

        /// <summary>
        /// Gives the same path as GetPathForPropertyInComponent.
        /// </summary>
        public AnimatablePath GetPathForAnimationAttributeInComponentByPropertyName(EntityComponent component, string propertyName) =>
            GetPathForPropertyInComponent(component, propertyName);

        /// <summary>The path a curve path names (see <see cref="AnimatablePath"/>), among the entities under this animatable.</summary>
        public AnimatablePath ResolvePath(string curvePath) {
            var slash = curvePath.IndexOf('/');
            // A path starting with a slash, with no slash, or with an unparsable guid gives null,
            // which the next line turns into an exception.
            var entity = slash > 0 && Guid.TryParse(curvePath.Substring(0, slash), out var guid)
                ? this.entity.GetHierarchy().FirstOrDefault(e => e.guid == guid)
                : null;
            if (entity == null) throw new ArgumentException($"No entity of '{this.entity.name}' is named by '{curvePath}'.", nameof(curvePath));
            var rest = curvePath.Substring(slash + 1);
            var separator = rest.IndexOf(AnimatablePath.COMPONENT_SEPARATOR);
            // With no separator, a rest containing a dot counts as a transform property, so
            // "guid/localPosition.x" resolves to TransformComponent with property
            // "localPosition.x"; otherwise the whole rest is the component name.
            var componentName = separator < 0 ? (rest.Contains('.') ? nameof(TransformComponent) : rest) : rest.Substring(0, separator);
            var component = entity.components.FirstOrDefault(c => c.Name == componentName)
                            ?? throw new ArgumentException($"'{entity.name}' has no {componentName}.", nameof(curvePath));
            // A non-transform component named without a separator gets a null property, so the
            // path names the component itself.
            var property = separator >= 0 ? rest.Substring(separator + 1) : component is TransformComponent ? rest : null;
            return new AnimatablePath(this, component, property);
        }
    }
}
