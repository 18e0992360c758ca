using EntityTypes;

namespace Entities.Components.LiveInput {
    /// <summary>The scene side of a live input device (suit, gloves, face capture, Coil Pro), named by its device id.</summary>
    public abstract class BaseLiveInputComponent : EntityComponent, IInputDevice {
        private string _deviceID;
        private bool _isLive;

        public string DeviceID {
            get => _deviceID;
            set => SetProperty(ref _deviceID, value, nameof(DeviceID));
        }

        /// <summary>Whether the device sends data now.</summary>
        public bool IsLive {
            get => _isLive;
            set => SetProperty(ref _isLive, value, nameof(IsLive));
        }
    }
}
