using System;
using Entities.Components.LiveInput;
using Entities.Events.LiveInputEvents;

namespace Entities.Animation.Actions.LiveActions {
    /// <summary>Live motion from a Smartglove.</summary>
    public class SmartgloveLiveAction : BaseLiveAction {
        private bool _isCoilProAvailable;
        private int _coilProLiveKey;

        /// <summary>Raised when the glove's Coil Pro becomes available or stops being so: it goes live or not, or the glove
        /// is assigned another (watched once the glove's entity is in a world).</summary>
        public event EventHandler<SmartglovesCoilProAvailableEventArg> OnCoilProAvailableStateChanged;

        /// <summary>Whether the glove is a right-hand one.</summary>
        public bool IsRight => GetLiveInputComponent<SmartglovesComponent>().IsRight;

        public bool IsCoilProAvailable => GetLiveInputComponent<SmartglovesComponent>().IsCoilProAvailable();

        public SmartgloveLiveAction(SmartglovesComponent device) : base(device) {
            _isCoilProAvailable = IsCoilProAvailable;
            var world = device.entity?.world;
            if (world == null) return;
            var assignKey = world.RegisterComponentPropertyValueChange(device, nameof(SmartglovesComponent.AssignCoilPro));
            WatchAssignedCoilPro();
            world.OnComponentPropertyValueChanged += (sender, e) => {
                if (e.Key == assignKey) WatchAssignedCoilPro();
                if (e.Key != assignKey && e.Key != _coilProLiveKey) return;
                var available = IsCoilProAvailable;
                if (available == _isCoilProAvailable) return;
                _isCoilProAvailable = available;
                OnCoilProAvailableStateChanged?.Invoke(this, new SmartglovesCoilProAvailableEventArg(available));
            };

            void WatchAssignedCoilPro() {
                if (_coilProLiveKey != 0) world.UnRegisterComponentPropertyValueChange(_coilProLiveKey);
                _coilProLiveKey = device.TryGetAssignedCoilPro(out var coilPro)
                    ? world.RegisterComponentPropertyValueChange(coilPro, nameof(BaseLiveInputComponent.IsLive))
                    : 0;
            }
        }
    }
}
