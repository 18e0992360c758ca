/*
 * Firmware status for a device; the last two names are aliases that reuse the values of
 * InstallFirmware and ConnectViaUSB.
 */
namespace Assets.Studio2.Scripts.Views.DeviceManagerView.Panels
{
    public enum DeviceFirmwareStatus
    {
        None = 0,
        InstallFirmware = 1,
        UpdateCompleted = 2,
        UpdateFailed = 3,
        ConnectViaUSB = 4,
        ModalOpenedToInstallFirmware = InstallFirmware,
        WirelessDeviceCantInstallFirmware = ConnectViaUSB,
    }
}
