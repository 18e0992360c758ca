/*
 * Names the sections a device properties panel can show, numbered from zero.
 */
namespace Assets.Studio2.Scripts.Views.DeviceManagerView
{
    public enum DevicePropertiesPanelView
    {
        Info,
        Wifi,
        Firmware,
        Diagnostics,
        RebootRequired
    }
}
