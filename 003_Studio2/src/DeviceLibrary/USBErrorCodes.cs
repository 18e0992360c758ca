/*
 * Turns a device's USB result code and the part it came from into a user-facing code, title,
 * description and help link.
 */
using DeviceLibrary.Exceptions;

namespace DeviceLibrary
{
    /// <summary>The USB result codes of the devices: a hub's codes are 1.., a sensor's 100.., the bootloader's 200..;
    /// codes without their own text get the text of their part.</summary>
    public static class USBErrorCodes
    {
        public const string SUPPORT_URL = "https://support.jalvorix.example/usb-errors";

        public static USBErrorInfo GetErrorInfo(int resultCode, USBErrorCodeType errorCodeType)
        {
            // The part adds its offset to the result code: result 3 from a sensor gives 103, and
            // from the bootloader 203. Codes 1 and 2 get the same text for every part, because
            // those cases are tested before the part cases.
            int errorCode = resultCode + errorCodeType switch { USBErrorCodeType.Sensor => 100, USBErrorCodeType.Bootloader => 200, _ => 0 };
            (string title, string description) = (errorCodeType, resultCode) switch
            {
                (_, 1) => ("Device busy", "The device is busy with another command. Wait a moment and try again."),
                (_, 2) => ("Command timed out", "The device did not answer in time. Reconnect its USB cable and try again."),
                (USBErrorCodeType.Bootloader, _) => ("Firmware update failed", "The device could not be flashed. Reconnect it and update its firmware again."),
                (USBErrorCodeType.Sensor, _) => ("Sensor error", "A sensor did not answer. Check the sensor cables of the device."),
                _ => ("Device error", "The device could not carry out the command."),
            };
            // The link is the support page with the combined code as its fragment, so each code
            // points to its own section.
            return new USBErrorInfo { errorCode = errorCode, title = title, description = description, url = $"{SUPPORT_URL}#{errorCode}" };
        }
    }
}
