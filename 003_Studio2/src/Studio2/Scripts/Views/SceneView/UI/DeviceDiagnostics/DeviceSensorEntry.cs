/*
 * Represents one sensor slot in a device diagnostics view. It holds the sensor's static data and
 * latest diagnostics frame, derives a state that sets its color, and shows a shared sensor-detail
 * floating panel on hover. SetSensor binds the data, UpdateDiagnosticsData refreshes it while
 * bound, and ResetSensor clears it, each raising a change notification for bound UI. All entries
 * share one detail panel fetched by identity, and the hover handler positions it and fills it with
 * this entry's data.
 */
using Studio2.Scripts.UI.ColorManagement;
using DeviceLibrary.WiFi;
using Jalvorix;
using Jalvorix.Smartsuit.Studio;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using UnityEngine;


namespace Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics
{
    public class DeviceSensorEntry : SerializedPropertyBase
    {
        [SerializeField] private FloatingPanelHookOnRequest floatingPanelHookOnRequest;

        /// <summary>
        /// Which side of the entry the detail panel attaches to. The owner sets it; until then it
        /// holds the enum's zero value.
        /// </summary>
        private SensorTooltipPosition _tooltipPosition;
        private DeviceSensorsDataPanel _mDeviceSensorsDataPanel;
        private SensorData _sensorsData;
        private EntityTypes.LiveInputFrames.IMCUSensorData _diagnosticsData;
        private SensorState _sensorState;
        /// <summary>
        /// Looks the panel up on first use and caches it. A null result is looked up again on the
        /// next access.
        /// </summary>
        private DeviceSensorsDataPanel _deviceSensorsDataPanel
        {
            get
            {
                if (_mDeviceSensorsDataPanel == null)
                    _mDeviceSensorsDataPanel = Jalvorix.Smartsuit.Studio.FloatingPanel.Get<DeviceSensorsDataPanel>(Jalvorix.Smartsuit.Studio.FloatingPanelIdentity.DEVICE_SENSORS_DATA_PANEL);
                return _mDeviceSensorsDataPanel;
            }
        }

        /// <summary>
        /// GOOD maps to success, ERROR to warning and BAD to error. NONE and any other state show
        /// the neutral signal color.
        /// </summary>
        private Color GetSensorStateColor()
        {
            switch (_sensorState)
            {
                case SensorState.GOOD:
                    return StudioColorManager.GetColor(UIColorTags.SignalSuccessPrimary);
                case SensorState.ERROR:
                    return StudioColorManager.GetColor(UIColorTags.SignalWarningPrimary);
                case SensorState.BAD:
                    return StudioColorManager.GetColor(UIColorTags.SignalErrorPrimary);
                case SensorState.NONE:
                    return StudioColorManager.GetColor(UIColorTags.SignalNone);
                default:
                    return StudioColorManager.GetColor(UIColorTags.SignalNone);
            }
        }

        public void SetSensor(SensorData sensorsData, EntityTypes.LiveInputFrames.IMCUSensorData diagnosticsData)
        {
            _sensorsData = sensorsData;
            _diagnosticsData = diagnosticsData;

            // Routes through the update path so the first frame refreshes state and panel the same
            // way later frames do.
            UpdateDiagnosticsData(diagnosticsData);
        }

        public void UpdateDiagnosticsData(EntityTypes.LiveInputFrames.IMCUSensorData diagnosticsData)
        {
            // An unbound entry ignores frames, so updates after ResetSensor do nothing until
            // SetSensor runs again.
            if (_sensorsData == null)
                return;

            _diagnosticsData = diagnosticsData;
            // Forwarded every frame. The panel discards data for any sensor other than the one it
            // shows.
            _deviceSensorsDataPanel.UpdateDiagnosticsData(_sensorsData, _diagnosticsData);

            _sensorState = _sensorsData.GetSensorState(_diagnosticsData);

            RaiseOnValueChanged();
        }

        public void ResetSensor()
        {
            _sensorsData = null;
            _diagnosticsData = null;
            _sensorState = SensorState.NONE;
            // Leaves the detail panel untouched; OnPointerExit is what closes and clears it.
            RaiseOnValueChanged();
        }

        public void SetSensorTooltipPosition(SensorTooltipPosition sensorTooltipPosition)
        {
            _tooltipPosition = sensorTooltipPosition;
        }

        public string SensorTooltipText
        {
            get
            {
                // Text appears only when there is no sensor state. With data bound, the detail
                // panel replaces the tooltip.
                if (_sensorState != SensorState.NONE) 
                    return null;

                return "Sensor data unavailable";
            }
        }

        public Color SensorColor
        {
            get { return GetSensorStateColor(); }
        }

        public void OnPointerEnter()
        {
            // Does nothing without state or data, or while the panel is already visible, so
            // hovering a second entry needs the first one's exit first.
            if (_sensorState == SensorState.NONE || _deviceSensorsDataPanel.IsVisible || _sensorsData == null) return;

            var sensorEntryRectTransform = UnityHelper.GetRectTransform(this);
            // Uses the scaled height so the panel offset follows the entry's displayed size.
            float sensorEntryHeight = sensorEntryRectTransform.rect.height * sensorEntryRectTransform.localScale.y;

            switch (_tooltipPosition)
            {
                case SensorTooltipPosition.Bottom:
                    _deviceSensorsDataPanel.SetBottomArrow(sensorEntryHeight);
                    break;
                case SensorTooltipPosition.Right:
                    _deviceSensorsDataPanel.SetRightArrow(sensorEntryHeight);
                    break;
            }

            // Filled before GrabControl so the panel opens with this sensor's values.
            // SetSensorData forces an update even though the panel is still hidden.
            _deviceSensorsDataPanel.SetSensorData(_sensorsData, _diagnosticsData);
            floatingPanelHookOnRequest.GrabControl();
        }

        public void OnPointerExit()
        {
            // Returns early only when the panel is hidden and this entry has no state. Otherwise
            // it closes and clears the shared panel.
            if (!_deviceSensorsDataPanel.IsVisible && _sensorState == SensorState.NONE) return;

            floatingPanelHookOnRequest.ClosePanel();
            _deviceSensorsDataPanel.ResetPanelData();
        }
    }
}
