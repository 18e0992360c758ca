using System;
using System.Collections.Generic;
using System.Linq;
using Entities.Animation;
using Entities.Animation.Actions;
using Entities.Animation.AnimXCurves;
using Entities.Animation.Layers;
using Entities.Helper;
using Entities.Persistence.IWorld;
using EntityTypes;

namespace Entities.Animator {
    /// <summary>Runs the post-processing of recorded layers after an edit: their foot locks are detected again, over the
    /// changed range or the whole layer, so the timeline shows locks that match the edited motion.</summary>
    public class PostProcessAnimatorController {
        private readonly HashSet<BaseLayer> _processedLayers = new HashSet<BaseLayer>();
        private IWorldOfEntities _world;

        public string name { get; }
        public float frameRate { get; set; } = WorldAnimatorController.DEFAULT_FRAME_RATE;

        public PostProcessAnimatorController(string name, IWorldOfEntities world = null) {
            this.name = name;
            _world = world;
        }

        /// <summary>Processes every layer of a clip over a range of clip time; the clip's world is used when none was given.</summary>
        public void ChangeRequest(AnimationClip clip, TimeRangeLong range) {
            _world ??= clip.world;
            foreach (var layer in clip.GetLayers()) ChangeRequest(layer, range);
        }

        /// <summary>Detects a layer's foot locks again over a range of clip time; no range, or onlyRange false, processes the
        /// whole layer, and a range of one time only passes the change on. Layers without a foot-lock detector and its locks are left alone.</summary>
        public void ChangeRequest(BaseLayer layer, TimeRangeLong range, bool onlyRange = true) {
            if (!(layer.action is TimeAction action) || !layer.IsLocomotionConstraintAvailable(out var detector)
                || !layer.IsFootKinematicConstraintAvailable(out var footLocks)) return;
            if (onlyRange && range != null && !(range.duration > TimeLong.zero)) { // an edit at one time (a foot lock keyed, a layer moved): the locks stay as the user left them
                layer.RequestChange(range);
                return;
            }
            if (_world == null) throw new InvalidOperationException($"{name}: no world to pose while processing '{layer.FriendlyName}'.");
            var keys = action.GetKeyRange();
            var processed = keys;
            if (onlyRange && range != null && range.duration > TimeLong.zero)
                processed = new TimeRangeLong(TimeLong.Max(keys.start, layer.ToActionTime(range.start)), TimeLong.Min(keys.end, layer.ToActionTime(range.end)));
            if (processed.end < processed.start) return;
            RemoveKeys(footLocks.leftFootLock, processed);
            RemoveKeys(footLocks.rightFootLock, processed);
            detector.DetectFootLocks(action, _world, processed, frameRate, footLocks);
            _processedLayers.Add(layer);
            var toClipTime = TimeLong.zero - layer.ToActionTime(TimeLong.zero);
            layer.RequestChange(new TimeRangeLong(processed.start + toClipTime, processed.end + toClipTime));
        }

        /// <summary>Processes again, whole, every layer processed so far.</summary>
        public void RestartAllLayers() {
            foreach (var layer in _processedLayers.ToList()) ChangeRequest(layer, null, false);
        }

        private static void RemoveKeys(FloatCurve curve, TimeRangeLong range) {
            for (var i = curve.keyCount - 1; i >= 0; i--)
                if (range.Contains(curve.GetKeyTime(i))) curve.RemoveKey(i);
        }
    }
}
