/*
 * A popup panel that lists devices, registered under the DEVICE_MANAGER_DEVICES_LIST identity so
 * other views can reach it through FloatingPanel.Get. Each time it opens, it runs the base open
 * logic and then sends a devices-list-opened tracking event.
 */
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Jalvorix.Smartsuit.Studio;

namespace Assets.Studio2.Scripts.Views.DeviceManagerView.DevicesList
{
    public class DeviceManagerDevicesList : PopupFloatingPanelSerializedProperty
    {
        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)] 
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;

        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.DEVICE_MANAGER_DEVICES_LIST;
        
        protected override void OnPanelOpen()
        {
            base.OnPanelOpen();
            _mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.DEVICES_LIST_OPENED);
        }
    }
}
