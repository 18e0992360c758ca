using Entities.Components.LiveInput;

namespace Entities.Animation.Actions.LiveActions {
    /// <summary>Live motion from a Smartglove.</summary>
    public class SmartgloveLiveAction : BaseLiveAction {
        public SmartgloveLiveAction(SmartglovesComponent device) : base(device) { }
    }
}
