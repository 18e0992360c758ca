namespace Entities.Components.Locomotion {
    /// <summary>The locomotion of an actor: how its feet meet the floor.</summary>
    public class LocomotionComponent : EntityComponent {
        public BipedGaitContainerComponent footGaitAnalyzerComponent => entity?.AddComponentIfNotExist<BipedGaitContainerComponent>();
    }
}
