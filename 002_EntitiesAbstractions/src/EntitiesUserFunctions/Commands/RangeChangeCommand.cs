using Entities.Animation;
using Entities.Animation.Layers;
using Entities.Helper;
using EntityTypes;

namespace EntitiesUserFunctions.Commands {
    /// <summary>Moves the range of clip time a layer plays over, its motion with it (a time-action layer's timeOffset
    /// shifts as its range start does); the change touches both the old and the new range.</summary>
    public class RangeChangeCommand : ICommand {
        private readonly BaseLayer _layer;
        private readonly TimeRangeLong _range;
        private TimeRangeLong _previous;

        public RangeChangeCommand(AnimationClip clip, BaseLayer layer, TimeRangeLong range) {
            _layer = layer;
            _range = range;
        }

        public void Do() {
            _previous = _layer.range;
            SetRange(_range, _previous);
        }

        public void Undo() => SetRange(_previous, _range);

        private void SetRange(TimeRangeLong range, TimeRangeLong replaced) {
            if (_layer is BaseTimeActionLayer timeActionLayer) timeActionLayer.timeOffset += range.start - _layer.range.start;
            _layer.range = range;
            _layer.RequestChange(new TimeRangeLong(TimeLong.Min(range.start, replaced.start), TimeLong.Max(range.end, replaced.end)));
        }
    }
}
