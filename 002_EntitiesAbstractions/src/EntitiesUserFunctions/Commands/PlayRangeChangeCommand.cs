using Entities.Animation;
using Entities.Helper;
using Entities.Persistence;

namespace EntitiesUserFunctions.Commands {
    /// <summary>Sets the range a clip plays; undo gives back the range it had (none: the span of its layers).</summary>
    public class PlayRangeChangeCommand : ICommand {
        private readonly AnimationClip _clip;
        private readonly TimeRangeLong _range;
        private TimeRangeLong _previous;

        public PlayRangeChangeCommand(World world, AnimationClip clip, TimeRangeLong range) {
            _clip = clip;
            _range = range;
        }

        public void Do() {
            _previous = _clip.playRange;
            _clip.SetPlayRange(_range);
        }

        public void Undo() => _clip.SetPlayRange(_previous);
    }
}
