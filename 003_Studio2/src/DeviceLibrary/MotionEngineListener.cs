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
    }
}
