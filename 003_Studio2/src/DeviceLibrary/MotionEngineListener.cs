/*
 * Adapts the device service to the motion engine interface. Each member passes straight through to
 * the service given at construction, and the driver version comes back as a task that is already
 * finished.
 */
using System.Threading.Tasks;
using DeviceLibrary.Interfaces;
using Stubs.DeviceService;

namespace DeviceLibrary
{
    /// <summary>The device service's motion engine as the program reaches it.</summary>
    public class MotionEngineListener : IMotionEngine
    {
        private readonly DeviceService _service;

        public MotionEngineListener(DeviceService service)
        {
            _service = service;
        }

        public Task<string> GetDriverVersionAsync() => Task.FromResult(_service.DriverVersion);

        public void SetGlovesFilterCalculatorEnabled(bool enabled) => _service.GlovesFilterEnabled = enabled;

        public bool IsDeviceDriverRunning => _service.IsDriverRunning;

        public void StartDeviceDriver() => _service.StartDriver();

        public void StopDeviceDriver() => _service.StopDriver();

        /// <summary>
        /// Recording counts as enabled exactly when the service reports a recording file name, so a
        /// null name means it is off.
        /// </summary>
        public bool IsDriverRecordingEnabled => _service.RecordingFilename != null;

        public string DriverRecordingFilename => _service.RecordingFilename;

        public void SetRecordingEnabled(bool enabled) => _service.SetRecordingEnabled(enabled);
    }
}
