namespace Entities.Components {
    /// <summary>A live input device paired to an actor.</summary>
    public class PairedSensorhubDevice<T> where T : EntityComponent {
        public T device { get; }

        public PairedSensorhubDevice(T device) {
            this.device = device;
        }
    }
}
