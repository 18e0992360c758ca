using System.Threading.Tasks;

namespace DeviceLibrary.Interfaces
{
    /// <summary>The device service's motion engine: the driver behind the live inputs.</summary>
    public interface IMotionEngine
    {
        Task<string> GetDriverVersionAsync();
        void SetGlovesFilterCalculatorEnabled(bool enabled);
        bool IsDeviceDriverRunning { get; }
        void StartDeviceDriver();
        void StopDeviceDriver();
        bool IsDriverRecordingEnabled { get; }
        string DriverRecordingFilename { get; }
        void SetRecordingEnabled(bool enabled);
    }
}
