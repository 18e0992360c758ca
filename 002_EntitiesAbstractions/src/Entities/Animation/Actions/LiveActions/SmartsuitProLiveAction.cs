using Entities.Components.LiveInput;

namespace Entities.Animation.Actions.LiveActions {
    /// <summary>Live motion from a Smartsuit Pro, a body capture suit.</summary>
    public class SmartsuitProLiveAction : BodyCaptureLiveAction {
        public SmartsuitProLiveAction(BodyCaptureComponent suit) : base(suit) { }

        /// <summary>The solver's steps a second; the solver ticks it once a step.</summary>
        public LiveRate solverRate { get; } = new LiveRate(100f);

        /// <summary>The suit hardware's average time between frames, in seconds (0 until frames arrive).</summary>
        public float averageRealHardwareStep {
            get {
                var rate = inputProcessRate.rate;
                return rate > 0 ? 1f / rate : 0f;
            }
        }
    }
}
