namespace DeviceLibrary.WiFi
{
    /// <summary>How a sensor is doing, worst last: no data, good, a warning (saturated or magnetometer off), or bad (offline or uncalibrated).</summary>
    public enum SensorState
    {
        NONE,
        GOOD,
        ERROR,
        BAD,
    }
}
