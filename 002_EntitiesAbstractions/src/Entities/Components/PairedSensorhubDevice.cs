using System.Linq;
using Entities.Animation.Actions.LiveActions;
using Entities.Components.LiveInput;
using Entities.Persistence;

namespace Entities.Components {
    /// <summary>A live input device paired to an actor.</summary>
    public class PairedSensorhubDevice<T> where T : EntityComponent {
        public T device { get; }

        /// <summary>The live action streaming the device in its world; null when its world has none for it.</summary>
        public BaseLiveAction liveAction => (device.entity?.world as World)?.animation.sceneLiveActions
            .FirstOrDefault(a => a.GetLiveInputComponent<BaseLiveInputComponent>() == (EntityComponent)device);

        public PairedSensorhubDevice(T device) {
            this.device = device;
        }
    }
}
