using System;
using System.Linq;
using System.Numerics;
using Entities;
using Entities.Animation;
using Entities.Animation.ClipPlayer;
using Entities.Animation.Constraints;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Components.LiveInput;
using Entities.Helper.Enums;
using EntitiesExporters.Export;
using StudioRuntimes.TransformHandles;

namespace StudioRuntimes
{
    /// <summary>The scene outliner's, actor profile's and presenter's edits of a scene (export options, face corrections,
    /// clip targets and names, Coil Pro placement and visibility, actor profiles), each one undoable change on the
    /// scene's command stack.</summary>
    public static class StudioSceneViewEdits
    {
        public static void ChangeExportOptions(this IStudioScene scene, Action<ExportOptions> setExportOptions, ExportOptions newOptions, ExportOptions oldOptions) =>
            scene.Do(new ValueChangeCommand<ExportOptions>(setExportOptions, oldOptions, newOptions));

        public static void ChangeFaceCaptureConfiguration(this IStudioScene scene, IActorClip clip, FaceCorrectionConfiguration corrections)
        {
            FaceCaptureConstraint constraint = clip?.GetFaceLayer()?.action?.GetFirstConstraintByType<FaceCaptureConstraint>();
            if (constraint != null)
                Set(scene, () => constraint.Configuration, v => constraint.Configuration = v, corrections);
        }

        public static void ResetFaceCaptureConfiguration(this IStudioScene scene, IActorClip clip) =>
            ChangeFaceCaptureConfiguration(scene, clip, FaceCorrectionConfiguration.DEFAULT);

        public static void SetClipMainTarget(this IStudioScene scene, AnimationClip clip, AnimatableComponent target) =>
            Set(scene, () => clip.mainTarget.component, clip.SetMainTarget, target);

        /// <summary>The outliner shows a take of one clip under the take's name: the take is renamed with its clip, in the same undoable change.</summary>
        public static void RenameClip(this IStudioScene scene, BaseClip clip, string name)
        {
            ClipGroup take = scene.world.clipPlayers.OfType<ClipGroup>().FirstOrDefault(t => t.clipType == ClipType.Default && t.GetClips().Contains(clip as AnimationClip));
            Set(scene, () => (clip.name, take?.name), v => { clip.name = v.Item1; if (take != null) take.name = v.Item2; }, (name, name));
        }

        public static void RenameClipGroup(this IStudioScene scene, ClipGroup clipGroup, string name) =>
            Set(scene, () => clipGroup.name, v => clipGroup.name = v, name);

        public static void ChangeCoilProVisibility(this IStudioScene scene, CoilProComponent coilPro, EntityVisibilityState state)
        {
            AnimatableComponent animatable = coilPro?.entity?.GetComponentInChildren<AnimatableComponent>();
            if (animatable != null)
                scene.ChangeEntityVisibilityState(animatable, state);
        }

        /// <summary>Moves the Coil Pro on the floor so that the actor stands at the world origin.</summary>
        public static void PlaceCoilProToHaveActorInOrigin(this IStudioScene scene, CoilProComponent coilPro, NewtonComponent actor)
        {
            var coilTransform = coilPro.entity.transform;
            Vector3 actorPosition = actor.entity.transform.position;
            Set(scene, () => coilTransform.position, v => coilTransform.position = v,
                coilTransform.position - new Vector3(actorPosition.X, 0f, actorPosition.Z));
        }

        /// <summary>Puts a retargeted character back on its actor's origin.</summary>
        public static void ResetCustomCharacterToOrigin(this IStudioScene scene, RetargetedSkinConfigurationsComponent characterConfiguration)
        {
            var characterTransform = characterConfiguration.entity.root.transform;
            Set(scene, () => characterTransform.localPosition, characterTransform.SetLocalPosition, Vector3.Zero);
        }

        public static void SetActorProfileData(this IStudioScene scene, Entity actor, ActorProfileData profileData)
        {
            ActorProfileComponent profile = actor.GetComponentInChildren<ActorProfileComponent>();
            if (profile == null)
                return;
            Set(scene, () => new ActorProfileData(profile), v =>
            {
                profile.SetFromActorProfileData(v);
                profile.ApplyProfileToSkeleton();
            }, profileData);
        }

        private static void Set<T>(IStudioScene scene, Func<T> get, Action<T> set, T value) =>
            scene.Do(new ValueChangeCommand<T>(set, get(), value));
    }
}
