namespace Entities.Helper {
    /// <summary>One measurement the actor profile panel lets the user enter.</summary>
    public class ActorProfileMeasurement {
        public ActorDimension Dimension { get; }
        public string DisplayName { get; }
        public bool IsRequired { get; }

        public ActorProfileMeasurement(ActorDimension dimension, string displayName, bool isRequired) {
            Dimension = dimension;
            DisplayName = displayName;
            IsRequired = isRequired;
        }
    }
}
