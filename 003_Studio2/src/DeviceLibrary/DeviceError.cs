namespace DeviceLibrary
{
    /// <summary>What keeps a device from working, as the device service reports it.</summary>
    public enum DeviceError
    {
        NONE,
        UNKNOWN,
        BOOTLOADER_ACTIVE,
        BOOTLOADER_INITIALIZE_FAILED,
        FIRMWARE_UPDATE_REQUIRED,
        HUB_SENSOR_VERSION_MISMATCH,
        INITIALIZATION_FAILED,
        MISSING_CALIBRATION_VALUES,
        MISSING_PRODUCTION_ASSEMBLY,
        MISSING_SERIAL_NUMBER,
        NO_SENSORS_INITIALIZED,
        SENSORS_INITIALIZE_FAILED,
        SENSORS_LOAD_FAILED,
    }
}
