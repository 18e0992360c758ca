using System.Collections.Generic;
using Entities.Animation.Actions;
using Entities.Animation.AnimatablePaths;
using Entities.Components.Animation;
using Entities.Components.Reference;
using Entities.Helper;
using EntityTypes;

namespace Entities.Animation.Layers {
    /// <summary>A time-action layer of a recorded clip: the action's time maps to the clip's time by an offset.</summary>
    public class TimeActionInstanceLayer : BaseTimeActionLayer {
        public TimeActionInstanceLayer(TimeAction action, TimeLong timeOffset, TimeRangeLong range = null, string friendlyName = null)
            : base(action, timeOffset, range, friendlyName) { }

        /// <summary>A layer of its own new action, from the clip's start.</summary>
        public TimeActionInstanceLayer(string friendlyName)
            : this(new TimeAction { name = friendlyName }, TimeLong.zero, null, friendlyName) { }

        /// <summary>The animatable the layer's action drives as the clip's main target, added as an empty reference when it has none.</summary>
        public ComponentReference<AnimatableComponent> mainTarget {
            get {
                var target = GetAnimatableTarget(MAIN_TARGET);
                if (target == null) {
                    target = new AnimatableTarget(MAIN_TARGET, null);
                    action.animatables.Add(target);
                }
                return target.target;
            }
        }

        /// <summary>The animatables the layer's action knows, by key.</summary>
        public List<AnimatableTarget> animatables => action.animatables;

        /// <summary>Where the action's time zero and its last key fall in clip time.</summary>
        public void GetTimeTransformStartEnd(ref TimeLong start, ref TimeLong end) {
            start = timeOffset;
            end = timeOffset + ((TimeAction)action).GetKeyRange().end;
        }
    }
}
