using System;
using Entities.Components.LiveInput;
using EntityTypes;

namespace Entities.Animation.Actions.LiveActions {
    /// <summary>An action whose motion comes from a live input device while it streams.</summary>
    public abstract class BaseLiveAction : BaseAction, ISceneElement, IInputDevice {
        private readonly BaseLiveInputComponent _liveInputComponent;

        /// <summary>Raised with the device's live state when it starts or stops sending (once its entity is in a world).</summary>
        public event EventHandler<bool> onDataReceiverLiveStateChanged;

        protected BaseLiveAction(BaseLiveInputComponent liveInputComponent) {
            _liveInputComponent = liveInputComponent ?? throw new ArgumentNullException(nameof(liveInputComponent));
            name = liveInputComponent.FriendlyName;
            var world = liveInputComponent.entity?.world;
            if (world == null) return;
            var key = world.RegisterComponentPropertyValueChange(liveInputComponent, nameof(BaseLiveInputComponent.IsLive));
            world.OnComponentPropertyValueChanged += (sender, e) => {
                if (e.Key == key) onDataReceiverLiveStateChanged?.Invoke(this, _liveInputComponent.IsLive);
            };
        }

        public string DeviceID => _liveInputComponent.DeviceID;

        /// <summary>The frames a second the device's data arrives at; the device feed ticks it once a frame.</summary>
        public LiveRate inputProcessRate { get; } = new LiveRate(100f);

        /// <summary>Whether the animator is recording this device's motion now.</summary>
        public bool isRecording { get; internal set; }

        public T GetLiveInputComponent<T>() where T : BaseLiveInputComponent => _liveInputComponent as T;

        public bool IsDataReceiverLive() => _liveInputComponent.IsLive;
    }
}
