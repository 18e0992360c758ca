namespace Entities.Helper {
    /// <summary>Whether an actor's Coil Pro calibration may start, or what prevents it.</summary>
    public enum CoilCalibrationState {
        Allowed,
        NotPaired,
        TooClose,
        TooFar,
        BadSignalQuality,
        HandsOccluded,
        LocationSensorSaturation
    }
}
