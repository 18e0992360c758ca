using EntityTypes;

namespace Entities.Animation.TimeTransform {
    /// <summary>Where a time-action layer places its action in clip time: the clip time at which the action's time zero plays.</summary>
    public class BaseTimeTransform {
        public TimeLong offset { get; }

        public BaseTimeTransform(TimeLong offset) => this.offset = offset;
    }
}
