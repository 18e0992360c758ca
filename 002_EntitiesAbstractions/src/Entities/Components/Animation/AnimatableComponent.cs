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
    }
}
