using System;
using System.Numerics;
using System.Threading.Tasks;
using Entities;
using Entities.Animation.ClipPlayer;
using Entities.Animation.Constraints;
using Entities.Animation.Layers;
using Entities.Helper;
using Entities.Components;
using Entities.Components.LiveInput;
using GarmeDor.models.assets;
using Studio.LiveStreamFrames;
using StudioRuntimes.Managers;
using StudioRuntimes.TransformHandles;

namespace StudioRuntimes
{
    /// <summary>Scene edits the views ask for beyond the scene's own commands, each done as one undoable change on
    /// the scene's command stack.</summary>
    public static class StudioSceneExtensions
    {
        /// <summary>The scene's live streamer (004's StudioFrameStreamer over the scene's world).</summary>
        public static IStudioLiveStreamer GetStudioLiveStreamer(this IStudioScene scene) =>
            scene is StudioScene studioScene ? studioScene.GetStudioLiveStreamer()
                : throw new InvalidOperationException($"{scene.GetType().Name} has no live streamer");

        /// <summary>Adds the entity to the scene as an element of the team API; an actor (with a Newton) is a Person.</summary>
        public static Task<bool> CreateSceneElement(this IStudioScene scene, Entity entity, RmpAssetType assetType = RmpAssetType.NONE)
        {
            if (assetType == RmpAssetType.NONE)
                assetType = entity.GetComponentInChildren<NewtonComponent>() != null ? RmpAssetType.Person : RmpAssetType.Prop;
            return scene.CreateSceneElementEntity(entity, assetType);
        }

        public static void SetActiveClip(this IStudioScene scene, IClipPlayer clip) => Set(scene, () => scene.world.activeClip, scene.world.SetActiveClip, clip);

        public static void DeselectActiveClip(this IStudioScene scene) => SetActiveClip(scene, null);

        /// <summary>Turns the Coil Pro upside down (or back) by half a turn around its X axis.</summary>
        public static void FlipCoilPro(this IStudioScene scene, CoilProComponent coilPro, bool inverted)
        {
            if (coilPro.IsUpsideDown() == inverted)
                return;
            var transform = coilPro.entity.transform;
            Set(scene, () => transform.localRotation, transform.SetLocalRotation, Quaternion.CreateFromAxisAngle(Vector3.UnitX, MathF.PI) * transform.localRotation);
        }

        public static void ResetCoilProToOrigin(this IStudioScene scene, CoilProComponent coilPro)
        {
            var transform = coilPro.entity.transform;
            Set(scene, () => (transform.localPosition, transform.localRotation), v => { transform.SetLocalPosition(v.Item1); transform.SetLocalRotation(v.Item2); },
                (Vector3.Zero, Quaternion.Identity));
        }

        public static void SetCoilUsesCustomHeight(this IStudioScene scene, CoilProComponent coilPro, bool useCustomHeight) =>
            Set(scene, () => coilPro.UseCustomHeight, v => coilPro.UseCustomHeight = v, useCustomHeight);

        public static void ChangeCoilCaptureSpaceVisibility(this IStudioScene scene, CoilProComponent coilPro, bool visible) =>
            Set(scene, () => coilPro.IsCaptureSpaceVisible, v => coilPro.IsCaptureSpaceVisible = v, visible);

        public static void ChangeCoilProResidualVolumeVisible(this IStudioScene scene, CoilProComponent coilPro, bool visible) =>
            Set(scene, () => coilPro.IsResidualVolumeVisible, v => coilPro.IsResidualVolumeVisible = v, visible);

        public static void ResetPositionToWorldOrigin(this IStudioScene scene, Entity entity) =>
            Set(scene, () => entity.transform.position, v => entity.transform.position = v, Vector3.Zero);

        public static void ResetActorPositionToLocalOrigin(this IStudioScene scene, Entity actor) =>
            Set(scene, () => actor.transform.localPosition, actor.transform.SetLocalPosition, Vector3.Zero);

        public static void ResetTransformScale(this IStudioScene scene, Entity entity) =>
            Set(scene, () => entity.transform.localScale, entity.transform.SetLocalScale, Vector3.One);

        /// <summary>Sets the play range of every clip of a clip player (the timeline's play range).</summary>
        public static void PlayRangeChangeCommand(this IStudioScene scene, IClipPlayer clipPlayer, TimeRangeLong newRange)
        {
            foreach (var clip in clipPlayer.GetClips())
                scene.PlayRangeChangeCommand(clip, newRange);
        }

        /// <summary>Throws away the edits of a layer's foot locks: they are detected again over the whole layer.</summary>
        public static void RevertLocomotionFootLocks(this IStudioScene scene, BaseLayer layer)
        {
            if (!layer.IsLocomotionConstraintAvailable(out _))
                throw new InvalidOperationException($"Layer '{layer.FriendlyName}' has no foot-lock detection to revert to");
            scene.postProcessController.ChangeRequest(layer, null, false);
        }

        /// <summary>Moves a layer from the legacy foot-lock detection to the current one (same thresholds and
        /// elevation tracking), then detects its foot locks again.</summary>
        public static void UpgradeLocomotionFootLocks(this IStudioScene scene, BaseLayer layer)
        {
            if (!layer.IsLocomotionLegacyConstraintAvailable(out var legacy))
                return;
            var constraints = layer.action.constraints;
            var upgraded = new LocomotionConstraint
            {
                heightThreshold = legacy.heightThreshold,
                isSnapSpaceActive = legacy.isSnapSpaceActive,
                snapSpaceValue = legacy.snapSpaceValue,
                isConstraintActive = legacy.isConstraintActive,
            };
            Set<BaseConstraint>(scene, () => legacy, c =>
            {
                int index = constraints.IndexOf(c == upgraded ? legacy : upgraded);
                if (index >= 0)
                    constraints[index] = c;
            }, upgraded);
            scene.postProcessController.ChangeRequest(layer, null, false);
        }

        private static void Set<T>(IStudioScene scene, Func<T> get, Action<T> set, T value) =>
            scene.Do(new ValueChangeCommand<T>(set, get(), value));
    }
}
