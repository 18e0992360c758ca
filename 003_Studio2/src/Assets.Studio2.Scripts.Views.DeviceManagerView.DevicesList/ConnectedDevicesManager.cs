/*
 * Shows the connected devices as a list of entries bound to the injected device manager's Devices
 * collection, with one entry per device created and destroyed by the base instancer. Each new
 * entry has its selection handler wired up. Every entry created or destroyed raises onValueChanged
 * so bound views refresh, and HasDevices reflects the visible entries. Selecting an entry opens
 * the device manager panel for that device and then closes the devices list panel.
 */
using System;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Managers;
using Studio2.Scripts.Models;
using Jalvorix.Smartsuit.Studio;
using StudioRuntimes.Managers;
using StudioRuntimes.JalvorixDevices;
using Entities.Abstractions.Helper;
using Entities.Persistence.Notifications;
using Serilog;
using ILogger = Serilog.ILogger;

namespace Assets.Studio2.Scripts.Views.DeviceManagerView.DevicesList
{
    public class ConnectedDevicesManager : SelectListEntryGenericInstancer<ConnectedDevicesEntry>, ISerializedProperty
    {
        private DeviceManagerFloatingPanel _mDeviceManager;
        private DeviceManagerDevicesList _mDevicesList;
        [StudioInject(StudioInjectionKey.IJalvorixDeviceManager)]
        private readonly IJalvorixDeviceManager _jalvorixDeviceManager;
        private ILogger _logger;

        /// <summary>
        /// The panel is fetched once through FloatingPanel.Get and cached. Unity's bool test on the
        /// field also treats a destroyed panel as missing, so a destroyed panel is fetched again.
        /// </summary>
        private DeviceManagerFloatingPanel _deviceManager =>
            _mDeviceManager
                ? _mDeviceManager
                : _mDeviceManager = FloatingPanel.Get<DeviceManagerFloatingPanel>(FloatingPanelIdentity.DEVICE_MANAGER);
        
        private DeviceManagerDevicesList _devicesList =>
            _mDevicesList
                ? _mDevicesList
                : _mDevicesList = FloatingPanel.Get<DeviceManagerDevicesList>(FloatingPanelIdentity.DEVICE_MANAGER_DEVICES_LIST);

        public bool HasDevices => HasVisibleEntries();

        public event EventHandler onValueChanged;

        protected override void Awake()
        {
            base.Awake();
            _logger = Logger.GetLogger<ConnectedDevicesManager>().WithUnityContext(this);
            
            // The list is bound in Awake after base.Awake runs, so _jalvorixDeviceManager must
            // already be injected when Awake runs.
            SetDataSource(_jalvorixDeviceManager.Devices);
        }

        private void Entry_onDeviceSelected(object sender, IJalvorixDevice e)
        {
            // The device manager panel is opened with the selected device before the list panel is
            // closed.
            _deviceManager.SetDeviceAndOpen(e);
            _devicesList.CloseFloatingPanel();
        }
        public void RaiseOnValueChanged()
        {
            onValueChanged?.Invoke(this, EventArgs.Empty);
        }


#region Entry override methods
        protected override void OnEntryToBeCreated(ConnectedDevicesEntry entry)
        {
            base.OnEntryToBeCreated(entry);

            // This subscription is paired with the removal in OnEntryToBeDestroyed, so a destroyed
            // entry no longer calls back into the manager.
            entry.onDeviceSelected += Entry_onDeviceSelected;
            RaiseOnValueChanged();
        }

        protected override void OnEntryToBeDestroyed(ConnectedDevicesEntry entry)
        {
            base.OnEntryToBeDestroyed(entry);

            entry.onDeviceSelected -= Entry_onDeviceSelected;
            RaiseOnValueChanged();
        }
#endregion
    }
}
