/*
 * Backs the shared tooltip panel that shows one sensor's details: identity, calibration, and
 * magnetometer, EMF, gyroscope and accelerometer status, each as a string plus a color.
 * SetSensorData records which sensor is shown, fills the static fields and then forces a
 * diagnostics update. Later UpdateDiagnosticsData calls, which may come from any entry, apply only
 * while the panel is visible and only for that same sensor. ResetPanelData clears everything.
 * SetBottomArrow and SetRightArrow anchor the panel and push it away from the anchor through its
 * pivot. Every change raises a change notification.
 */
using DeviceLibrary.WiFi;
using EntityTypes.LiveInputFrames;
using Jalvorix;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.UI.ColorManagement;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.DeviceDiagnostics
{
    public class DeviceSensorsDataPanel : FloatingPanelSerializedProperty
    {
        /// <summary>
        /// Converts entry height into pivot units. For example, a height of 50 gives an offset of
        /// 0.4.
        /// </summary>
        private const float TOOLTIP_OFFSET_SCALE_FACTOR = 0.008f;
        /// <summary>
        /// The sensor whose values are shown. Frames for any other sensor are ignored, and it is
        /// null after ResetPanelData.
        /// </summary>
        private SensorData _shownSensor;

        /// <summary>
        /// Color for values in a normal state; warnings and errors use signal colors instead.
        /// </summary>
        private UIColorTags _sensorNormalValueColor = UIColorTags.PrimaryTextNormal;

        public override FloatingPanelIdentity Identity { get; } = FloatingPanelIdentity.DEVICE_SENSORS_DATA_PANEL;

        public void SetSensorData(SensorData sensorsData, EntityTypes.LiveInputFrames.IMCUSensorData diagnosticsData)
        {
            _shownSensor = sensorsData;

            SensorName = sensorsData.SensorName;

            SensorId = sensorsData.SensorId;
            HasCalibrationValue = sensorsData.HasCalibrationValues;
            // Missing calibration shows "No" in the error color. Otherwise it shows "Yes" in the
            // normal color.
            CalibrationStatus = sensorsData.MissingCalibration ? "No" : "Yes";
            CalibrationStatusColor = sensorsData.MissingCalibration ? StudioColorManager.GetColor(UIColorTags.SignalErrorPrimary) : StudioColorManager.GetColor(_sensorNormalValueColor);

            HasEMF = sensorsData.HasEMF;
            HasMagnetometer = sensorsData.HasMagnetometer;

            // Forced because the panel is usually still hidden here, and the unforced path would
            // skip the update.
            UpdateDiagnosticsData(sensorsData, diagnosticsData, true);
        }

        public void UpdateDiagnosticsData(SensorData sensorsData, EntityTypes.LiveInputFrames.IMCUSensorData diagnosticsData, bool forceUpdate = false)
        {
            // A hidden panel skips per-frame work unless forced.
            if (!IsVisible && !forceUpdate) return;
            // Compares against the shown sensor with Equals. After ResetPanelData nothing matches
            // until SetSensorData runs again.
            if (!sensorsData.Equals(_shownSensor)) return;

            bool magnetometerIsDisabled = diagnosticsData.GetMagnetometerDisabled();
            MagnetometerStatus = magnetometerIsDisabled ? "Disabled" : "Enabled";
            // A disabled magnetometer is shown as a warning, not an error.
            MagnetometerStatusColor = magnetometerIsDisabled ? StudioColorManager.GetColor(UIColorTags.SignalWarningPrimary) : StudioColorManager.GetColor(_sensorNormalValueColor);

            bool emfIsSaturated = diagnosticsData.GetEmfSaturated();
            EMFStatus = GetSaturationString(emfIsSaturated);
            EMFStatusColor = GetSaturationColor(emfIsSaturated);

            bool gyroscopeIsSaturated = diagnosticsData.GetGyroscopeSaturated();
            GyroscopeSaturatedValue = GetSaturationString(gyroscopeIsSaturated);
            GyroscopeSaturatedColor = GetSaturationColor(gyroscopeIsSaturated);

            bool accelerometerIsSaturated = diagnosticsData.GetAccelerometerSaturated();
            AccelerometerSaturatedValue = GetSaturationString(accelerometerIsSaturated);
            AccelerometerSaturatedColor = GetSaturationColor(accelerometerIsSaturated);

            RaiseOnValueChanged();
        }

        /// <summary>
        /// Shared by EMF, gyroscope and accelerometer so all three use the same words and colors.
        /// </summary>
        private string GetSaturationString(bool saturated)
        {
            return saturated ? "Oversaturated" : "OK";
        }

        private Color GetSaturationColor(bool saturated)
        {
            return saturated ? StudioColorManager.GetColor(UIColorTags.SignalWarningPrimary) : StudioColorManager.GetColor(_sensorNormalValueColor);
        }


        /// <summary>
        /// Strings go to null and colors return to normal, so the next sensor starts from a neutral
        /// panel.
        /// </summary>
        public void ResetPanelData()
        {
            _shownSensor = null;
            SensorName = null;

            SensorId = null;
            HasCalibrationValue = false;
            HasEMF = false;
            HasMagnetometer = false;

            CalibrationStatus = null;
            MagnetometerStatus = null;
            EMFStatus = null;
            GyroscopeSaturatedValue = null;
            AccelerometerSaturatedValue = null;

            CalibrationStatusColor = StudioColorManager.GetColor(_sensorNormalValueColor);
            MagnetometerStatusColor = StudioColorManager.GetColor(_sensorNormalValueColor);
            EMFStatusColor = StudioColorManager.GetColor(_sensorNormalValueColor);
            GyroscopeSaturatedColor = StudioColorManager.GetColor(_sensorNormalValueColor);
            AccelerometerSaturatedColor = StudioColorManager.GetColor(_sensorNormalValueColor);

            RaiseOnValueChanged();
        }

        /// <summary>
        /// Anchors to the bottom center of the parent rect. Because the pivot is in the panel's own
        /// normalized units, the offset is a fraction of the panel's height, not of the entry's
        /// height.
        /// </summary>
        public void SetBottomArrow(float sensorEntryHeight)
        {
            var thisRectTransform = UnityHelper.GetRectTransform(this);

            thisRectTransform.anchorMin = new Vector2(0.5f, 0f);
            thisRectTransform.anchorMax = new Vector2(0.5f, 0f);

            float offset = GetOffset(sensorEntryHeight);

            // A negative y pivot lifts the panel's bottom edge above the anchor. For example, an
            // offset of 0.4 on a panel 200 units tall puts its bottom edge 80 units above the
            // anchor.
            thisRectTransform.pivot = new Vector2(0.5f, -offset);
            ShowBottomArrow = true;

            RaiseOnValueChanged();
        }

        public void SetRightArrow(float sensorEntryHeight)
        {
            var thisRectTransform = UnityHelper.GetRectTransform(this);
            // Anchors to the middle of the parent's right edge.
            thisRectTransform.anchorMin = new Vector2(1f, 0.5f);
            thisRectTransform.anchorMax = new Vector2(1f, 0.5f);

            float offset = GetOffset(sensorEntryHeight);

            // An x pivot beyond 1 puts the panel's right edge left of the anchor by the offset
            // times the panel's width. For example, 1.4 on a 300-unit-wide panel puts it 120 units
            // to the left.
            thisRectTransform.pivot = new Vector2(1f + offset, 0.5f);
            // ShowRightArrow is derived as the opposite of this flag, so exactly one arrow shows.
            ShowBottomArrow = false;
            RaiseOnValueChanged();
        }

        private float GetOffset(float sensorEntryHeight)
        {
            return sensorEntryHeight * TOOLTIP_OFFSET_SCALE_FACTOR;
        }

        public bool ShowBottomArrow { get; private set; }
        public bool ShowRightArrow { get { return !ShowBottomArrow; } }

        public bool HasMagnetometer { get; private set; }
        public bool HasEMF { get; private set; }
        public bool HasCalibrationValue { get; private set; }

        public string SensorId { get; private set; }
        public string SensorName { get; private set; }

        public string CalibrationStatus { get; private set; }
        public string MagnetometerStatus { get; private set; }
        public string EMFStatus { get; private set; }
        public string GyroscopeSaturatedValue { get; private set; }
        public string AccelerometerSaturatedValue { get; private set; }

        public Color CalibrationStatusColor { get; private set; }
        public Color MagnetometerStatusColor { get; private set; }
        public Color EMFStatusColor { get; private set; }
        public Color GyroscopeSaturatedColor { get; private set; }
        public Color AccelerometerSaturatedColor { get; private set; }

    }
}
