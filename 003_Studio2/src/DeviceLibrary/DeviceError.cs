/*
 * Device errors, each with a Description attribute holding its title. DeviceLibraryHelper groups
 * them to decide whether a firmware update is allowed, suggested or required.
 */
using System.ComponentModel;

namespace DeviceLibrary
{
    /// <summary>What keeps a device from working, as the device service reports it; the description is the title the views show.</summary>
    public enum DeviceError
    {
        /// <summary>
        /// NONE is the first value, so a default DeviceError means no error.
        /// </summary>
        [Description("No error")] NONE,
        [Description("Unknown error")] UNKNOWN,
        [Description("Device in bootloader mode")] BOOTLOADER_ACTIVE,
        [Description("Bootloader failed to initialize")] BOOTLOADER_INITIALIZE_FAILED,
        [Description("Firmware update required")] FIRMWARE_UPDATE_REQUIRED,
        /// <summary>
        /// Together with FIRMWARE_UPDATE_REQUIRED, this counts as needing a firmware update.
        /// </summary>
        [Description("Firmware version mismatch")] HUB_SENSOR_VERSION_MISMATCH,
        [Description("Device failed to initialize")] INITIALIZATION_FAILED,
        [Description("Missing calibration values")] MISSING_CALIBRATION_VALUES,
        [Description("Missing production assembly number")] MISSING_PRODUCTION_ASSEMBLY,
        [Description("Missing serial number")] MISSING_SERIAL_NUMBER,
        [Description("No sensors initialized")] NO_SENSORS_INITIALIZED,
        [Description("Sensors failed to initialize")] SENSORS_INITIALIZE_FAILED,
        [Description("Sensors failed to load")] SENSORS_LOAD_FAILED,
    }
}
