using Entities.Animation;
using Entities.Animation.Layers;
using Entities.Animation.TimeTransform;
using Entities.Helper;
using Entities.Persistence;
using EntityTypes;

namespace EntitiesUserFunctions.Commands {
    /// <summary>Moves a time-action layer's action to a new place in clip time: its played range moves with it, and the
    /// change touches both the old and the new range.</summary>
    public class TimeTransformChangeCommand : ICommand {
        private readonly BaseTimeActionLayer _layer;
        private readonly BaseTimeTransform _timeTransform;
        private TimeLong _previous;

        public TimeTransformChangeCommand(World world, AnimationClip clip, BaseTimeActionLayer layer, BaseTimeTransform timeTransform) {
            _layer = layer;
            _timeTransform = timeTransform;
        }

        public void Do() {
            _previous = _layer.timeOffset;
            SetOffset(_timeTransform.offset);
        }

        public void Undo() => SetOffset(_previous);

        private void SetOffset(TimeLong offset) {
            var replaced = _layer.range;
            var shift = offset - _layer.timeOffset;
            _layer.timeOffset = offset;
            _layer.range = new TimeRangeLong(replaced.start + shift, replaced.end + shift);
            _layer.RequestChange(new TimeRangeLong(TimeLong.Min(_layer.range.start, replaced.start), TimeLong.Max(_layer.range.end, replaced.end)));
        }
    }
}
