using System.Threading.Tasks;
using EntityTypes;

namespace StudioRuntimes.JalvorixDevices
{
    /// <summary>A Smartglove as a device: besides its input, its coil sensor's electromagnetic field tracking can be reset
    /// (re-initialised against the Coil Pro).</summary>
    public interface ISmartgloveDevice : IInputDevice
    {
        /// <summary>
        /// Asynchronous. Await the task before relying on the reset.
        /// </summary>
        Task EMFReset();
    }
}
