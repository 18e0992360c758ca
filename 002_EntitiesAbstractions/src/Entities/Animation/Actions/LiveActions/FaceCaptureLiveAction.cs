using Entities.Animation.Constraints;
using Entities.Components.LiveInput;

namespace Entities.Animation.Actions.LiveActions {
    /// <summary>Live motion from a face capture device.</summary>
    public class FaceCaptureLiveAction : BaseLiveAction {
        /// <summary>The live face gets the corrections of a <see cref="FaceCaptureConstraint"/> fed by the device.</summary>
        public FaceCaptureLiveAction(FaceCaptureComponent device) : base(device) {
            constraints.Add(new FaceCaptureConstraint { faceCaptureSource = new AnimatableComponentReference<FaceCaptureComponent>(device) });
        }
    }
}
