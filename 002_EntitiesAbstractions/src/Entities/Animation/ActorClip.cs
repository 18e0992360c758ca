using System;
using System.Linq;
using Entities.Animation.Actions;
using Entities.Animation.Actions.LiveActions;
using Entities.Animation.Constraints;
using Entities.Animation.Layers;
using Entities.Components;
using Entities.Components.LiveInput;
using Entities.Helper;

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

        /// <summary>The actor the take animates, or null when it is not in the world.</summary>
        public NewtonComponent GetMainTargetNewton() => TryGetMainTargetEntity(out var target) ? target.GetComponentInChildren<NewtonComponent>() : null;

        public BaseLayer GetBodyLayer() => GetLayerWithRole(LayerRole.Suit);
        public bool HasFaceLayer() => GetFaceLayer() != null;
        public BaseLayer GetFaceLayer() => GetLayerWithRole(LayerRole.FaceCapture);
        public bool HasLeftHandLayer() => GetLeftHandLayer() != null;
        public BaseLayer GetLeftHandLayer() => GetLayerWithRole(LayerRole.GloveL);
        public bool HasRightHandLayer() => GetRightHandLayer() != null;
        public BaseLayer GetRightHandLayer() => GetLayerWithRole(LayerRole.GloveR);

        /// <summary>The entity of the device whose motion the body layer plays (see <see cref="GetLayerDeviceEntity"/>).</summary>
        public Entity GetBodyLayerEntity() => GetLayerDeviceEntity(GetBodyLayer(), a => a.TryGetPairedBodyCapture(out var p) ? p.device : null);

        public Entity GetLeftHandLayerEntity() => GetLayerDeviceEntity(GetLeftHandLayer(), a => a.GetPairedSmartgloveLeft()?.device);

        public Entity GetRightHandLayerEntity() => GetLayerDeviceEntity(GetRightHandLayer(), a => a.GetPairedSmartgloveRight()?.device);

        /// <summary>The Coil Pro the clip was made with: one it plays live, or the one its actor's gloves are assigned to.</summary>
        public Entity GetCoilProLayerEntity() => this.IsCoilProAttached(out var coilPro) ? coilPro.entity : null;

        /// <summary>Whether the clip has a layer from a device whose diagnostics can be shown.</summary>
        public bool HasDiagnosticDeviceLayers() =>
            GetBodyLayerEntity() != null || GetLeftHandLayerEntity() != null || GetRightHandLayerEntity() != null || GetCoilProLayerEntity() != null;

        /// <summary>A live layer's device entity; for a recorded layer, that of the device paired to the clip's actor in its role.</summary>
        private Entity GetLayerDeviceEntity(BaseLayer layer, Func<NewtonComponent, EntityComponent> pairedDevice) {
            if (layer == null) return null;
            if (layer.action is BaseLiveAction live) return live.GetLiveInputComponent<BaseLiveInputComponent>().entity;
            return TryGetMainTargetEntity(out var target) && target.GetComponentInChildren<NewtonComponent>() is { } actor ? pairedDevice(actor)?.entity : null;
        }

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

        public bool IsTreadmillActive() => GetBodyLayer()?.action?.GetFirstConstraintByType<TreadmillConstraint>()?.isConstraintActive ?? false;

        public bool IsToeBendActive() => GetBodyLayer()?.action?.GetFirstConstraintByType<ToeBendConstraint>()?.isConstraintActive ?? false;

        /// <summary>Whether elevation tracking is on; false when the clip has no foot-lock detector.</summary>
        public bool TryGetIsSnapSpaceActive(out bool isActive) {
            var detector = GetSmartsuitProLayer()?.action.GetFirstConstraintByType<LocomotionConstraint>();
            isActive = detector?.isSnapSpaceActive ?? false;
            return detector != null;
        }

        /// <summary>The step height of elevation tracking; false when the clip has no foot-lock detector.</summary>
        public bool TryGetSnapSpaceValue(out float value) {
            var detector = GetSmartsuitProLayer()?.action.GetFirstConstraintByType<LocomotionConstraint>();
            value = detector?.snapSpaceValue ?? 0f;
            return detector != null;
        }

        public bool TryGetLocomotionLegacyConstraint(out LocomotionLegacyConstraint constraint) {
            constraint = GetSmartsuitProLayer()?.action.GetFirstConstraintByType<LocomotionLegacyConstraint>();
            return constraint != null;
        }
    }
}
