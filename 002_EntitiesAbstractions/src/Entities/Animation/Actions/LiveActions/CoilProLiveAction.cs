using Entities.Animation.Constraints;
using Entities.Components.LiveInput;

namespace Entities.Animation.Actions.LiveActions {
    /// <summary>Live motion from a Coil Pro.</summary>
    public class CoilProLiveAction : BaseLiveAction {
        public CoilProLiveAction(CoilProComponent device) : base(device) {
            constraints.Add(new SmartglovesCoilProConstraint());
        }

        /// <summary>The scene entity of the Coil Pro the action streams.</summary>
        public Entity GetSyncedLiveEntity() => GetLiveInputComponent<CoilProComponent>().entity;
    }
}
