using System;
using System.Numerics;
using System.Threading.Tasks;
using Entities;
using Entities.Animation.ClipPlayer;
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

        private static void Set<T>(IStudioScene scene, Func<T> get, Action<T> set, T value) =>
            scene.Do(new ValueChangeCommand<T>(set, get(), value));
    }
}
