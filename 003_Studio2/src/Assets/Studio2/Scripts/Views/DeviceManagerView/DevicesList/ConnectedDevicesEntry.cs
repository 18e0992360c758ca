/*
 * A list entry for one IJalvorixDevice. It exposes read-only properties derived from the device
 * for UI binding and refreshes them when the device raises onDeviceUpdated. A select request
 * becomes onDeviceSelected carrying the device, and the owning manager handles that event.
 */
using System;
using Studio2.Scripts.Models;
using DeviceLibrary.Helpers;
using StudioRuntimes.JalvorixDevices;
using StudioRuntimes.Utilities;
using Studio2.Scripts.Utilities;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.DeviceManagerView.DevicesList
{
    public class ConnectedDevicesEntry : SelectedListDataViewEntryWithProperty<IJalvorixDevice>
    {
        public event EventHandler<IJalvorixDevice> onDeviceSelected;

        public override string displayName => value.DisplayName;
        
        public bool IsDeviceLoading => value.IsDeviceLoading();
        public bool IsInteractable => true;
        public bool HasError => value.HasError;
        public bool ShowStatusMessage => value.GetShowStatusMessage();
        public bool IsUSBConnected => value.IsUSBConnected;
        public bool IsWifiConnected => value.IsWiFiConnected;

        public string DeviceStatus => value.StatusMessage;
        public Sprite DeviceTypeSprite => InputDeviceUtilities.GetInputDeviceIcon(value, SpriteSizes.LARGE);
        public Color StatusTextColor => UnityHelper.GetColor(value.GetDeviceStatusColorTag());

        protected override void OnEntryStart()
        {
            base.OnEntryStart();
            // Subscribed in OnEntryStart and removed in OnEntryDestroyed, so the device keeps no
            // handler pointing at a destroyed entry.
            value.onDeviceUpdated += Value_onDeviceUpdated;
        }

        public override void OnEntryDestroyed()
        {
            base.OnEntryDestroyed();
            value.onDeviceUpdated -= Value_onDeviceUpdated;
        }

        private void Value_onDeviceUpdated(object sender, EventArgs e)
        {
            // The refresh is sent to Unity's main thread, so bindings re-read the device
            // properties there whichever thread raised the update.
            AsyncThread.RunOnMainThread(RaiseOnValueChanged);
        }

        public override void RequestSelect()
        {
            // A select request is forwarded as onDeviceSelected with this entry's device, and the
            // listener decides what selecting means.
            onDeviceSelected?.Invoke(this, value);
        }
    }
}
