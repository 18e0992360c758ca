using Entities.Components.LiveInput;

namespace Entities.Animation.Actions.LiveActions {
    /// <summary>Live motion from a Smartsuit Pro, a body capture suit.</summary>
    public class SmartsuitProLiveAction : BodyCaptureLiveAction {
        public SmartsuitProLiveAction(BodyCaptureComponent suit) : base(suit) { }
    }
}
