using System.Collections.Generic;
using Entities.Animation.Actions;
using Entities.Animation.AnimatablePaths;
using Entities.Components;

namespace Entities.Animation.Constraints {
    /// <summary>Puts the motion of one humanoid (the source, reference 1) on another (the target, reference 0) each time the
    /// action is evaluated, as a retargeted character follows its actor. A reference names the humanoid's path and the key
    /// under which the action knows its animatable.</summary>
    public class HumanoidRetargetingConstraint : BaseConstraint {
        public const int TARGET_REFERENCE = 0;
        public const int SOURCE_REFERENCE = 1;

        private readonly Dictionary<int, (AnimatablePath path, string key)> _references = new Dictionary<int, (AnimatablePath, string)>();

        public void SetComponentReference(int index, AnimatablePath path, string key) => _references[index] = (path, key);

        /// <summary>The humanoid of a reference: under the animatable the action holds for its key now, else the one on its path.</summary>
        public bool TryGetHumanoid(BaseAction action, int index, out HumanoidComponent humanoid) {
            humanoid = null;
            if (!_references.TryGetValue(index, out var reference))
                return false;
            var animatable = action?.animatables.Find(t => t.key == reference.key)?.target.component;
            humanoid = animatable?.entity?.root.GetComponentInChildren<HumanoidComponent>() ?? reference.path?.component as HumanoidComponent;
            return humanoid != null;
        }

        public void Apply(BaseAction action) {
            if (TryGetHumanoid(action, SOURCE_REFERENCE, out var source) && TryGetHumanoid(action, TARGET_REFERENCE, out var target) && source != target)
                HumanoidRetargeter.Retarget(source, target);
        }
    }
}
