using System.Threading.Tasks;

namespace DeviceLibrary.Interfaces
{
    /// <summary>The device service's motion engine: the driver behind the live inputs.</summary>
    public interface IMotionEngine
    {
        Task<string> GetDriverVersionAsync();
        void SetGlovesFilterCalculatorEnabled(bool enabled);
    }
}
