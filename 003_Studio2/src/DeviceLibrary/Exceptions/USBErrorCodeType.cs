namespace DeviceLibrary.Exceptions
{
    /// <summary>Which part of a USB device answered a command with an error.</summary>
    public enum USBErrorCodeType
    {
        Hub,
        Sensor,
        Bootloader,
    }
}
