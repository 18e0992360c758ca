/*
 * Trims a time-action layer to a requested range clamped to the layer's untrimmed span, then
 * requests an update over the union of the old and new ranges. Undo restores the range saved in
 * Do.
 */
using Entities.Animation;
using Entities.Animation.Layers;
using Entities.Helper;
using Entities.Persistence;
using EntityTypes;

namespace EntitiesUserFunctions.Commands {
    /// <summary>Trims a time-action layer: it plays the new range, cut to the span its action has (a trim never plays
    /// past the recorded motion).</summary>
    public class TrimLayerCommand : ICommand {
        private readonly BaseTimeActionLayer _layer;
        private readonly TimeRangeLong _range;
        private TimeRangeLong _previous;

        public TrimLayerCommand(World world, AnimationClip clip, BaseTimeActionLayer layer, TimeRangeLong range) {
            _layer = layer;
            _range = range;
        }

        public void Do() {
            _previous = _layer.range;
            TimeLong start = default, end = default;
            _layer.GetUntrimmedRangeStartEnd(ref start, ref end);
            // Example: an untrimmed span of 0 to 100 and a request of -20 to 50 give 0 to 50.
            var trimmed = new TimeRangeLong(TimeLong.Max(start, _range.start), TimeLong.Min(end, _range.end));
            // A request wholly outside the span, such as 150 to 200 against 0 to 100, gives 150 to
            // 100, which collapses to the empty range 150 to 150.
            if (trimmed.end < trimmed.start) trimmed = new TimeRangeLong(trimmed.start, trimmed.start);
            SetRange(trimmed, _previous);
        }

        public void Undo() => SetRange(_previous, _layer.range);

        private void SetRange(TimeRangeLong range, TimeRangeLong replaced) {
            _layer.range = range;
            _layer.RequestChange(new TimeRangeLong(TimeLong.Min(range.start, replaced.start), TimeLong.Max(range.end, replaced.end)));
        }
    }
}
