using System;
using System.Linq;
using Entities.Animation.Actions;
using Entities.Animation.Constraints;
using Entities.Animation.Layers;

namespace Entities.Animation {
    /// <summary>A clip of an actor: recorded layers of its suit, gloves and face, or their live input.</summary>
    public class ActorClip : AnimationClip, IActorClip {
        public Guid actorGuid => mainTargetGuid;

        public ActorClip(string name, Guid actorGuid) : base(name, actorGuid) { }

        /// <summary>What the clip does to its actor, as live-stream frame metadata: recording (never for a stored clip),
        /// playing recorded motion, resting (no layer with an action) and streaming live input.</summary>
        public (bool isRecording, bool isPlayingSeekingNonRest, bool isPlayingSeekingRest, bool isStreaming) HasLayers() {
            var layers = GetLayers().Where(l => l.action != null).ToList();
            return (false, layers.Any(l => l.action is TimeAction), layers.Count == 0, layers.Any(l => l.action is BaseLiveAction));
        }

        /// <summary>The layer recorded from the suit, the one the locomotion (foot locks) edits.</summary>
        public TimeActionInstanceLayer GetSmartsuitProLayer() => GetLayers().OfType<TimeActionInstanceLayer>().FirstOrDefault();

        public bool TryGetFootKinematicConstraint(out FootKinematicConstraint constraint) {
            constraint = GetSmartsuitProLayer()?.action.GetFirstConstraintByType<FootKinematicConstraint>();
            return constraint != null;
        }
    }
}
