/*
 * The firmware update panel's two views: info, and update in progress.
 */
namespace Assets.Studio2.Scripts.Views.DeviceManagerView.Panels
{
    public enum FirmwareUpdatePanelView
    {
        InfoView,
        UpdatingFirmware
    }
}
