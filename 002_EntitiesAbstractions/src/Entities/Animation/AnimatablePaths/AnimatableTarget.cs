using Entities.Components.Animation;
using Entities.Components.Reference;

namespace Entities.Animation.AnimatablePaths {
    /// <summary>An animatable a layer's curves are played on, under the key its curves name it by.</summary>
    public class AnimatableTarget {
        public string key { get; }
        public ComponentReference<AnimatableComponent> target { get; }

        public AnimatableTarget(string key, AnimatableComponent animatable) {
            this.key = key;
            target = new ComponentReference<AnimatableComponent>(animatable);
        }
    }
}
