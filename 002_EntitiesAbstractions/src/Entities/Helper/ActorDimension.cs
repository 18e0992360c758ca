namespace Entities.Helper {
    /// <summary>The body measurements of an actor profile, in metres.</summary>
    public enum ActorDimension {
        TotalHeight,
        ShoulderHeight,
        ArmSpan,
        HipHeight,
        HipWidth,
        KneeHeight,
        AnkleHeight,
        ShoulderWidth,
        FootLength
    }
}
