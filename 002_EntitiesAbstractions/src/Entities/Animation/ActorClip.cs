using System;
using System.Linq;
using Entities.Animation.Actions;
using Entities.Animation.Actions.LiveActions;
using Entities.Animation.Constraints;
using Entities.Animation.Layers;
using Entities.Components.LiveInput;

namespace Entities.Animation {
    /// <summary>A clip of an actor: recorded layers of its suit, gloves and face, or their live input.</summary>
    public class ActorClip : AnimationClip, IActorClip {
        public Guid actorGuid => mainTargetGuid;

        /// <summary>What a layer carries: the suit's body, a glove's hand, the face.</summary>
        [Flags]
        public enum LayerRole {
            None = 0,
            Suit = 1,
            GloveL = 2,
            GloveR = 4,
            FaceCapture = 8,
        }

        public ActorClip(string name, Guid actorGuid) : base(name, actorGuid) { }

        /// <summary>A live layer's role comes from its device; a recorded layer keeps the roles it was recorded with.</summary>
        public static LayerRole GetLayerRole(BaseLayer layer) => layer.action switch {
            SmartgloveLiveAction glove => glove.GetLiveInputComponent<SmartglovesComponent>().IsRight ? LayerRole.GloveR : LayerRole.GloveL,
            FaceCaptureLiveAction => LayerRole.FaceCapture,
            BodyCaptureLiveAction => LayerRole.Suit,
            _ => layer.role,
        };

        public BaseLayer GetBodyLayer() => GetLayerWithRole(LayerRole.Suit);
        public bool HasFaceLayer() => GetFaceLayer() != null;
        public BaseLayer GetFaceLayer() => GetLayerWithRole(LayerRole.FaceCapture);
        public bool HasLeftHandLayer() => GetLeftHandLayer() != null;
        public BaseLayer GetLeftHandLayer() => GetLayerWithRole(LayerRole.GloveL);
        public bool HasRightHandLayer() => GetRightHandLayer() != null;
        public BaseLayer GetRightHandLayer() => GetLayerWithRole(LayerRole.GloveR);

        private BaseLayer GetLayerWithRole(LayerRole role) => GetLayers().FirstOrDefault(l => GetLayerRole(l).HasFlag(role));

        /// <summary>What the clip does to its actor, as live-stream frame metadata: recording (never for a stored clip),
        /// playing recorded motion, resting (no layer with an action) and streaming live input.</summary>
        public (bool isRecording, bool isPlayingSeekingNonRest, bool isPlayingSeekingRest, bool isStreaming) HasLayers() {
            var layers = GetLayers().Where(l => l.action != null).ToList();
            return (false, layers.Any(l => l.action is TimeAction), layers.Count == 0, layers.Any(l => l.action is BaseLiveAction));
        }

        /// <summary>The layer recorded from the suit, the one the locomotion (foot locks) edits.</summary>
        public TimeActionInstanceLayer GetSmartsuitProLayer() => GetLayers().OfType<TimeActionInstanceLayer>().FirstOrDefault();

        public bool IsLocomotionActive() => GetSmartsuitProLayer()?.IsLocomotionActive() ?? false;

        public bool TryGetFootKinematicConstraint(out FootKinematicConstraint constraint) {
            constraint = GetSmartsuitProLayer()?.action.GetFirstConstraintByType<FootKinematicConstraint>();
            return constraint != null;
        }

        public bool TryGetLocomotionConstraint(out LocomotionConstraint constraint) {
            constraint = GetSmartsuitProLayer()?.action.GetFirstConstraintByType<LocomotionConstraint>();
            return constraint != null && !(constraint is LocomotionLegacyConstraint);
        }

        public bool TryGetLocomotionLegacyConstraint(out LocomotionLegacyConstraint constraint) {
            constraint = GetSmartsuitProLayer()?.action.GetFirstConstraintByType<LocomotionLegacyConstraint>();
            return constraint != null;
        }
    }
}
