using System;
using Entities.Components.LiveInput;

namespace Entities.Animation.Actions.LiveActions {
    /// <summary>An action whose motion comes from a live input device while it streams.</summary>
    public abstract class BaseLiveAction : BaseAction {
        private readonly BaseLiveInputComponent _liveInputComponent;

        protected BaseLiveAction(BaseLiveInputComponent liveInputComponent) {
            _liveInputComponent = liveInputComponent ?? throw new ArgumentNullException(nameof(liveInputComponent));
            name = liveInputComponent.FriendlyName;
        }

        public T GetLiveInputComponent<T>() where T : BaseLiveInputComponent => _liveInputComponent as T;

        public bool IsDataReceiverLive() => _liveInputComponent.IsLive;
    }
}
