using DeviceLibrary.Helpers;
using EntityTypes;
using EntityTypes.LiveInputFrames;

namespace DeviceLibrary.WiFi
{
    /// <summary>One sensor of a suit or glove as the diagnostics show it: its name and id, what it carries,
    /// and its state from the status bits of its latest data. Calibration values come only with a live Wi-Fi device.</summary>
    public class SensorData
    {
        public InputDevices InputDevice { get; }
        public string SensorName { get; }
        public string SensorId { get; }
        public bool HasCalibrationValues { get; }
        public bool MissingCalibration { get; }
        public bool HasEMF { get; }
        public bool HasMagnetometer { get; }

        public SensorData(InputDevices inputDevice, IMCUSensorData sensor, IInputDevice wifiDevice = null)
        {
            InputDevice = inputDevice;
            bool isGlove = DeviceLibraryHelper.IsSmartglove(inputDevice);
            SensorName = isGlove ? DeviceLibraryHelper.GetSmartgloveSensorName(sensor).ToString() : DeviceLibraryHelper.GetSmartsuitSensorName(sensor).ToString();
            SensorId = sensor.sensorType.ToString("X2");
            HasCalibrationValues = wifiDevice != null;
            MissingCalibration = HasCalibrationValues && sensor.isOffline;
            HasEMF = isGlove || inputDevice == InputDevices.SMARTSUIT_PRO_2;
            HasMagnetometer = DeviceLibraryHelper.HasDeviceDiagnostics(inputDevice);
        }

        public SensorState GetSensorState(IMCUSensorData data)
        {
            if (data == null)
                return SensorState.NONE;
            if (data.isOffline || MissingCalibration)
                return SensorState.BAD;
            if (data.GetGyroscopeSaturated() || data.GetAccelerometerSaturated()
                || (HasEMF && data.GetEmfSaturated()) || (HasMagnetometer && data.GetMagnetometerDisabled()))
                return SensorState.ERROR;
            return SensorState.GOOD;
        }
    }
}
