namespace StudioRuntimes.Utilities
{
    /// <summary>What the actor filters panel shows of a clip's body filters: whether each is offered and its state.</summary>
    public struct LocomotionFilterData
    {
        public bool IsLocomotionAvailable;
        public bool IsLocomotionEnabled;
        public bool IsLegacyLocomotionEngineAvailable;
        public bool LegacyLocomotionEngine;
        public bool IsAutoDriftFixAvailable;
        public bool AutoDriftFix;
        public bool IsKneePopFilterAvailable;
        public bool IsKneePopFilterEnabled;
        public bool IsElevationTrackingAvailable;
        public bool CanAccessElevationTracking;
        public bool IsElevationTrackingEnabled;
        public float StepHeight;
        public bool IsPoseStabilizationAvailable;
        public bool IsPoseStabilizationEnabled;
        public bool IsTrackerSnapDistanceAvailable;
        public float TrackerSnapDistance;
    }
}
