/*
 * Base class for a device diagnostics view that fills per-sensor entries from one of three
 * sources: a live device, a live action, or a recorded entity played back in clip isolation mode.
 * Subclasses supply the sensor entry list and the mapping from sensor data to an entry, while this
 * class picks the source, subscribes to its updates and refreshes the values. Live selection goes
 * through SetJalvorixDevice, which moves the onDeviceUpdated subscription, and then through the
 * private SetLiveDiagnosticsDevice, which derives the device type flags and names and binds the
 * sensors. LateUpdate refreshes every frame while _runUpdate is set, and the world animator's time
 * updates drive refreshes while clip isolation mode is on. A network health percent from the live
 * action feeds a performance indicator and an optional tooltip panel.
 */
using System;
using DeviceLibrary;
using DeviceLibrary.Helpers;
using DeviceLibrary.Interfaces;
using DeviceLibrary.WiFi;
using Entities;
using Entities.Animation.Actions.LiveActions;
using Entities.Animator;
using Entities.Components.LiveInput;
using EntityTypes;
using EntityTypes.LiveInputFrames;
using Jalvorix.Smartsuit.Studio;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Utilities;
using StudioRuntimes;
using StudioRuntimes.Managers;
using StudioRuntimes.JalvorixDevices;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics
{
    public abstract class DeviceDiagnosticsEntry : SerializedPropertyBase
    {
        /// <summary>
        /// Applied to every sensor entry once, in Awake.
        /// </summary>
        [SerializeField] protected SensorTooltipPosition _sensorTooltipPosition;
        [StudioInject(StudioInjectionKey.IJalvorixDeviceManager)] protected IJalvorixDeviceManager JalvorixDeviceManager;
        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)] protected IStudioMixPanelTrackingManager MixPanelTrackingManager;
        [SerializeField] private FloatingPanelHookOnRequest deviceNetworkHealthTooltipHook;

        protected DeviceLibrary.InputDevices InputDevice { get; private set; }
        protected IJalvorixDevice Device { get; private set; }
        protected BaseLiveAction DeviceLiveAction { get; private set; }

        /// <summary>
        /// Set only by SetPlaybackDiagnosticsDevice; a non-null value marks playback as a selected
        /// source.
        /// </summary>
        private BaseLiveInputComponent _playbackLiveInputComponent;
        /// <summary>
        /// Sensor components gathered from the playback entity's children; RefreshUIValues reads
        /// them while clip isolation mode is on.
        /// </summary>
        private MCUSensorComponent[] _cachedPlaybackDeviceSensors;

        private readonly DevicePerformanceIndicator _networkHealthPerformanceIndicator = new DevicePerformanceIndicator(DevicePerformanceTypes.NetworkHealth);
        /// <summary>
        /// Last quality value copied from the live action's input process rate, compared against to
        /// skip repeated updates.
        /// </summary>
        private int _networkHealthPercent;

        private DeviceLivePerformanceTooltipPanel _networkHealthTooltipPanel;

        protected override void Awake()
        {
            base.Awake();

            StudioUIManager.uiContextManager.IsInClipIsolationMode.onValueChanged += IsInClipIsolationMode_onValueChanged;
            deviceNetworkHealthTooltipHook.onPanelOpened += DeviceNetworkHealthTooltipHook_onPanelOpened;
            deviceNetworkHealthTooltipHook.onPanelClosed += DeviceNetworkHealthTooltipHook_onPanelClosed;
            
            // GetSensorEntries must already return its entries at Awake time, since the tooltip
            // position is pushed into them here.
            foreach (var sensorEntry in GetSensorEntries())
            {
                sensorEntry.SetSensorTooltipPosition(_sensorTooltipPosition);
            }
            
            HideFeaturesManager.liveInputDebugInfo.isVisible.onValueChanged += LiveInputDebugInfo_onValueChanged;
        }

        protected abstract System.Collections.Generic.List<DeviceSensorEntry> GetSensorEntries();
        
        /// <summary>
        /// Set when a live source is selected and cleared in clip isolation mode or playback; gates
        /// the per-frame refresh.
        /// </summary>
        private bool _runUpdate;
        public void LateUpdate()
        {
            if (_runUpdate)
                RefreshUIValues();
        }

        protected virtual void OnDestroy()
        {
            StudioUIManager.uiContextManager.IsInClipIsolationMode.onValueChanged -= IsInClipIsolationMode_onValueChanged;
            deviceNetworkHealthTooltipHook.onPanelOpened -= DeviceNetworkHealthTooltipHook_onPanelOpened;
            deviceNetworkHealthTooltipHook.onPanelClosed -= DeviceNetworkHealthTooltipHook_onPanelClosed;
            HideFeaturesManager.liveInputDebugInfo.isVisible.onValueChanged -= LiveInputDebugInfo_onValueChanged;
            // The animator may already be gone during teardown, so the time-update unsubscribe is
            // guarded.
            if (StudioRuntimeUnity.worldAnimator.Value != null)
                StudioRuntimeUnity.worldAnimator.Value.onTimeUpdated -= Value_onTimeUpdated;
            // Detaches the onDeviceUpdated handler from any current device.
            SetJalvorixDevice(null);
        }

        private void IsInClipIsolationMode_onValueChanged(object sender, bool isInIsolationMode)
        {
            if (isInIsolationMode)
            {
                // In isolation mode refreshes follow timeline time instead of frames and show the
                // playback sensor values.
                _runUpdate = false;
                StudioRuntimeUnity.worldAnimator.Value.onTimeUpdated += Value_onTimeUpdated;
            }
            else
            {
                // Per-frame refresh resumes only if a live device is selected.
                _runUpdate = Device != null;
                StudioRuntimeUnity.worldAnimator.Value.onTimeUpdated -= Value_onTimeUpdated;
            }

            RefreshUIValues();
        }

        private void Value_onTimeUpdated(object sender, TimeUpdateEventArgs e)
        {
            RefreshUIValues();
        }
        
        private void DeviceNetworkHealthTooltipHook_onPanelOpened(object sender, FloatingPanel e)
        {
            // Fills the newly opened panel with the current percent; later changes are pushed by
            // UpdateDeviceNetworkHealth while the panel is visible.
            _networkHealthTooltipPanel = e as DeviceLivePerformanceTooltipPanel;
            _networkHealthPerformanceIndicator.UpdateIndicatorPerformancePercent(_networkHealthPercent);
            _networkHealthTooltipPanel.SetPanelData(_networkHealthPerformanceIndicator);
        }
        
        private void DeviceNetworkHealthTooltipHook_onPanelClosed(object sender, FloatingPanel e)
        {
            _networkHealthTooltipPanel = null;
        }

        private void LiveInputDebugInfo_onValueChanged(object sender, bool e)
        {
            RefreshUIValues();
        }

        #region Callbacks
        private void Device_onDeviceUpdated(object sender, EventArgs e)
        {
            // Names are re-read from the device that raised the event before the sensor values are
            // refreshed.
            SetLiveDeviceValues(sender as IJalvorixDevice);
            RefreshUIValues();
        }
        #endregion

        #region External Methods
        public void SetLiveDiagnosticsDevice(BaseLiveAction selectedLiveAction)
        {
            // Selecting the same action again does nothing; a null action throws.
            if (DeviceLiveAction == selectedLiveAction) return;

            DeviceLiveAction = selectedLiveAction ?? throw new ArgumentNullException(nameof(selectedLiveAction));
            // When a device can be resolved for the action it becomes Device; otherwise Device is
            // not changed by this call.
            if (InputDeviceUtilities.TryGetDevice<IJalvorixDevice>(JalvorixDeviceManager, DeviceLiveAction, out var device))
            {
                SetJalvorixDevice(device);
            }
            
            SetLiveDiagnosticsDevice();
        }

        public void SetLiveDiagnosticsDevice(IJalvorixDevice selectedDevice)
        {
            // Selecting the same device again does nothing; a null device throws before any state
            // changes.
            if (Device == selectedDevice) return;

            SetJalvorixDevice(selectedDevice ?? throw new ArgumentNullException(nameof(selectedDevice)));
            SetLiveDiagnosticsDevice();
        }

        private void SetJalvorixDevice(IJalvorixDevice device)
        {
            // Unsubscribing from the previous device before switching means only one device's
            // updates reach this view.
            if (Device != null)
            {
                Device.onDeviceUpdated -= Device_onDeviceUpdated;
            }

            Device = device;
            if (Device != null)
            {
                Device.onDeviceUpdated += Device_onDeviceUpdated;
            }
        }
        
        private void SetLiveDiagnosticsDevice()
        {
            // The device takes precedence over the action as the source of type and names; with
            // neither set this throws.
            IInputDevice inputDeviceSource = Device ?? (IInputDevice)DeviceLiveAction;
            
            if (inputDeviceSource == null)
                throw new NullReferenceException("No non-null live input device defined");
            _runUpdate = true; 
        
            SetLiveDeviceValues(inputDeviceSource);
            InputDevice = DeviceLibraryHelper.GetInputDevice(inputDeviceSource);
            IsSmartglove = DeviceLibraryHelper.IsSmartglove(InputDevice);
            IsSmartsuit = DeviceLibraryHelper.IsSmartsuitPro(InputDevice);
            IsSmartsuitPro2 = InputDevice == DeviceLibrary.InputDevices.SMARTSUIT_PRO_2;
            // Live data is shown only when an action exists and its data receiver reports live.
            ShowLiveData = DeviceLiveAction != null && DeviceLiveAction.IsDataReceiverLive();
            
            // Sensor entries are bound here only for devices that carry Wi-Fi sensor data.
            if (Device?.HasWifiSensorData ?? false)
            {
                SetSensors(Device);
            }
        
            InitializeDevice();
        }
        
        private void SetLiveDeviceValues(IInputDevice device)
        {
            DeviceTypeName = DeviceLibraryHelper.GetInputDeviceDisplayName(device);
            DeviceName = InputDeviceUtilities.GetDisplayName(device, true);
            
            RaiseOnValueChanged();
        }
        
        public void SetPlaybackDiagnosticsDevice(Entity deviceEntity)
        {
            if (deviceEntity == null)
                throw new ArgumentNullException(nameof(deviceEntity));
            
            if (!deviceEntity.TryGetComponentWithInterface<BaseLiveInputComponent>(out var liveInputComponent))
            {
                throw new InvalidOperationException($"Could not find a {typeof(BaseLiveInputComponent)} in Entity {deviceEntity.name}");
            }
            
            // Selecting the same component again skips the rebuild; a null entity or a missing
            // component throws before this check.
            if (_playbackLiveInputComponent == liveInputComponent) return;
            _playbackLiveInputComponent = liveInputComponent;
            _cachedPlaybackDeviceSensors = deviceEntity.GetComponentsInChildren<MCUSensorComponent>();

            // Playback values are refreshed by timeline time updates, so the per-frame refresh is
            // turned off.
            _runUpdate = false;
            InputDevice = DeviceLibraryHelper.GetInputDevice(liveInputComponent);
            DeviceTypeName = DeviceLibraryHelper.GetInputDeviceDisplayName(liveInputComponent);
            DeviceName = InputDeviceUtilities.GetDisplayName(liveInputComponent, true);
            ShowLiveData = false;

            var sensors = _cachedPlaybackDeviceSensors;
            SetSensors(sensors, InputDevice);
            InitializeDevice();
        }
        
        /// <summary>
        /// Called after the names, flags and sensors are set; the base pushes the current network
        /// health percent into the indicator and notifies listeners.
        /// </summary>
        protected virtual void InitializeDevice()
        {
            _networkHealthPerformanceIndicator.UpdateIndicatorPerformancePercent(_networkHealthPercent);
            RaiseOnValueChanged();
        }

        public virtual void ResetDiagnosticDevice()
        {
            SetJalvorixDevice(null);
            DeviceLiveAction = null;
            _playbackLiveInputComponent = null;
            _cachedPlaybackDeviceSensors = null;
            _runUpdate = false;
            InputDevice = InputDevices.NONE;
            IsSmartglove = false;
            IsSmartsuit = false;
            IsSmartsuitPro2 = false;
            ShowLiveData = false;
            DeviceTypeName = null;
            DeviceName = null;
            
            foreach (var sensorEntry in GetSensorEntries())
            {
                sensorEntry.ResetSensor();
            }

            RaiseOnValueChanged();
        }
        
        public bool HasConnectedDevice()
        {
            // True if any of the three sources is set, whether or not it has diagnostics data.
            return Device != null || DeviceLiveAction != null || _playbackLiveInputComponent != null;
        }
        
        public void RefreshUIValues()
        {
            // In isolation mode only the cached playback sensors are read; outside it only a live
            // device with Wi-Fi sensor data is read, and it also updates network health. A change
            // notification is raised in every case.
            if (StudioUIManager.uiContextManager.IsInClipIsolationMode.Value)
            {
                if (_cachedPlaybackDeviceSensors != null)
                    UpdateSensorsData(_cachedPlaybackDeviceSensors);
            }
            else if (Device?.HasWifiSensorData ?? false)
            {
                UpdateSensorsData(Device.GetIMUSensorData());
                UpdateDeviceNetworkHealth();
            }
            
            RaiseOnValueChanged();
        }
        
        protected void SetSensors(IMCUSensorData[] sensorsList, InputDevices inputDevice)
        {
            // Sensors with no matching entry are skipped, as they are in the device overload and
            // in UpdateSensorsData.
            if (sensorsList == null)
                throw new ArgumentNullException(nameof(sensorsList));

            foreach (var sensorData in sensorsList)
            {
                if (TryGetSensorEntry(sensorData, out var sensorEntry))
                {
                    sensorEntry.SetSensor(new SensorData(inputDevice, sensorData), sensorData);
                }
            }
        }

        protected abstract bool TryGetSensorEntry(IMCUSensorData sensor, out DeviceSensorEntry sensorEntry);

        protected void SetSensors(IJalvorixDevice device)
        {
            if (device == null) 
                throw new ArgumentNullException(nameof(device));
            
            foreach (var sensorData in device.GetIMUSensorData())
            {
                if (TryGetSensorEntry(sensorData, out var sensorEntry))
                {
                    // The live overload also passes the device's Wi-Fi device into SensorData.
                    sensorEntry.SetSensor(new SensorData(device.InputDevice, sensorData, device.WiFiDevice), sensorData);
                }
            }
        }

        protected virtual void UpdateSensorsData(IMCUSensorData[] sensorsList)
        {
            if (sensorsList == null)
                throw new ArgumentNullException(nameof(sensorsList));

            foreach (var sensorData in sensorsList)
            {
                if (TryGetSensorEntry(sensorData, out var sensorEntry))
                {
                    sensorEntry.UpdateDiagnosticsData(sensorData);
                }
            }
        }

        private void UpdateDeviceNetworkHealth()
        {
            // Network health is read only from a live action.
            if (DeviceLiveAction == null) return;

            // An unchanged quality returns early: if the action reports 80 twice, the second call
            // does nothing, while a change to 75 updates the label to "75%", the indicator, and
            // the tooltip if it is open.
            if (_networkHealthPercent == DeviceLiveAction.inputProcessRate.quality) return;

            _networkHealthPercent = DeviceLiveAction.inputProcessRate.quality;
            _networkHealthPerformanceIndicator.UpdateIndicatorPerformancePercent(_networkHealthPercent);

            if (_networkHealthTooltipPanel?.IsVisible ?? false)
            {
                _networkHealthTooltipPanel.SetPanelData(_networkHealthPerformanceIndicator);
            }
            
            RaiseOnValueChanged();
        }

        public bool HasDiagnosticsData()
        {
            IInputDevice data = null;

            // Sources are checked in priority order: a device with Wi-Fi sensor data, then a live
            // action, then a playback component with at least one cached sensor. The first match
            // is asked whether its device type has diagnostics.
            if (Device?.HasWifiSensorData ?? false)
                data = Device;
            else if (DeviceLiveAction != null)
                data = DeviceLiveAction;
            else if (_playbackLiveInputComponent != null)
            {
                if (_cachedPlaybackDeviceSensors?.Length > 0)
                    data = _playbackLiveInputComponent;
            }

            if (data == null)
                return false;

            return DeviceLibraryHelper.HasDeviceDiagnostics(data);
        }
        #endregion
        
        #region Exposed Properties
        public bool IsSmartglove { get; private set; }
        public bool IsSmartsuit { get; private set; }
        public bool IsSmartsuitPro2 { get; private set; }
        public bool ShowLiveData { get; private set; }
        public string DeviceTypeName { get; private set; }
        public string DeviceName { get; private set; }

        public string NetworkHealthPercentLabel => $"{_networkHealthPercent}%";
        public Color NetworkHealthLabelColor => _networkHealthPerformanceIndicator.contentColor;
        public void OpenNetworkHealthTooltip()
        {
            // The tooltip opens only while live data is shown.
            if (ShowLiveData)
            {
                deviceNetworkHealthTooltipHook.GrabControl();
            }
        }

        public void CloseNetworkHealthTooltip()
        {
            deviceNetworkHealthTooltipHook.ClosePanel();
        }
        #endregion
    }
}
