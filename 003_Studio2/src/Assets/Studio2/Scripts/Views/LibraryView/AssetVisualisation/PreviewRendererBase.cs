/*
 * Keeps a preview World with one cached character and plays library animation clips on it through
 * rendererComposite. Start loads the world and takes its first root entity as the cached
 * character. After that, BindAnimationToPlayback can, for each clip, strip the world back to that
 * character and add the clip's own reference character, driven by the clip. It then links the two
 * with a humanoid retargeting constraint, so the cached character follows the motion. Only the
 * cached character is mirrored into Unity, once, on the subclass's culling layer, while the public
 * methods forward playback, seeking, camera rotation and looping to rendererComposite.
 */
using Entities;
using Entities.Animation;
using Entities.Animation.Actions;
using Entities.Animation.ClipPlayer;
using Entities.Animation.Constraints;
using Entities.Animation.Layers;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Persistence;
using Entities.Pipeline;
using EntityTypes;
using Studio2.Scripts.DependencyInjection;
using JalvorixSession.Interfaces;
using JalvorixSession.models;
using System;
using System.Collections.Generic;
using System.Linq;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Serialization;
using AnimationClip = Entities.Animation.AnimationClip;

namespace Studio2.Scripts.Views.LibraryView.AssetVisualisation
{
    public abstract class PreviewRendererBase : InjectableMonoBehaviour
    {
        protected abstract string previewCullingLayerName { get; }

        [FormerlySerializedAs("previewRendererComposite")] [SerializeField]
        protected AnimationPreviewRendererComposite rendererComposite;
        /// <summary>
        /// Set only at the end of InitializeWorld; BindAnimationToPlayback refuses to bind before
        /// then.
        /// </summary>
        protected bool isWorldInitialized = false;
        protected LibraryAnimationProvider animationProvider;

        protected World cachedWorld;
        /// <summary>
        /// First root entity of the loaded world. CleanUpCachedWorld never removes it, and it is
        /// the entity mirrored into Unity.
        /// </summary>
        private Entity _cachedPreviewCharacter;
        /// <summary>
        /// Guards the one-time MirrorEntityInUnity call.
        /// </summary>
        private bool _hasMirroredNewtonEntity;

        [StudioInject(StudioInjectionKey.IMotionLibraryManager)]
        protected IMotionLibraryManager motionLibraryManager;

        public event EventHandler<bool> onPlaybackLoopingStateChanged;

        protected override void Awake()
        {
            base.Awake();
            // The provider wraps the injected manager; the tile renderer uses it for downloads and
            // for download checks.
            animationProvider = new LibraryAnimationProvider(motionLibraryManager);
            rendererComposite.onPlaybackLoopingStateChanged += RendererComposite_OnPlaybackLoopingStateChanged;
        }

        private void Start()
        {
            // The world is loaded in Start, so any bind requested before this runs returns false.
            InitializeWorld();
        }

        protected virtual void OnDestroy()
        {
            rendererComposite.onPlaybackLoopingStateChanged -= RendererComposite_OnPlaybackLoopingStateChanged;
        }

        public void SetAnimationPlay(bool play)
        {
            if (play)
            {
                PlayAnimation();
            }
            else
            {
                PauseAnimation();
            }
        }

        public void PlayAnimation()
        {
            rendererComposite.PlayAnimation();
        }

        public virtual void PauseAnimation()
        {
            rendererComposite.PauseAnimation();
        }

        public void MoveAnimationToNormalizedTime(float normalizedTime)
        {
            rendererComposite.MoveAnimationToNormalizedTime(normalizedTime);
        }

        public void MovePreviewCamera(Vector2 cameraMovement)
        {
            rendererComposite.RotateCameraAroundPivot(cameraMovement);
        }

        public bool GetPlaybackLoopingState()
        {
            return rendererComposite.GetPlaybackLoopingState();
        }

        public void SetPlaybackLoopingState(bool isLooping)
        {
            rendererComposite.SetPlaybackLoopingState(isLooping);
        }

        protected void StopAnimating()
        {
            rendererComposite.StopAnimating();
        }

        protected void InitializeWorld()
        {
            cachedWorld = EntityFactory.LoadNewtonWorld(false);
            // Relies on the loaded world having at least one root entity.
            _cachedPreviewCharacter = cachedWorld.RootEntities[0];

            // With no arguments, this adds the cached character without a clip and only
            // deserialises the world.
            cachedWorld = SetUpAndGetWorldWithAnimationData();
            rendererComposite.BindAnimationToPlayback(cachedWorld);

            isWorldInitialized = true;
        }

        protected virtual bool BindAnimationToPlayback(AnimationClip animationClip,
            MotionLibraryAssetViewData motionLibraryAssetViewData, TakeMetaData takeMetaData,
            TimeLong animationStartTime = default)
        {
            if (!isWorldInitialized)
            {
                return false;
            }

            // The clip's own reference character becomes the animated source; the cached character
            // is driven through retargeting.
            Entity originalCharacter = takeMetaData.referenceHierarchy;

            // Playback is stopped before the world it reads from is rebuilt.
            StopAnimating();

            cachedWorld = SetUpAndGetWorldWithAnimationData(cachedWorld, animationClip, originalCharacter);

            // A start past the end falls back to half the range length: for a range of 2 s to 6 s
            // and a start of 8 s, playback begins at 2 s.
            if (animationStartTime > animationClip.GetPlayRangeEndTime())
            {
                animationStartTime = (animationClip.GetPlayRangeEndTime() - animationClip.GetPlayRangeStartTime()) *
                                     0.5;
            }

            // The rebuilt world is handed to the composite before playback starts at the chosen
            // time in seconds.
            rendererComposite.BindAnimationToPlayback(cachedWorld);
            rendererComposite.PlayAnimation(animationStartTime.GetSeconds());

            return true;
        }

        protected World SetUpAndGetWorldWithAnimationData(
            World world = null, AnimationClip previewClip = null, Entity originalCharacter = null)
        {
            // Starts from a world that holds only the cached character and no animation.
            CleanUpCachedWorld();

            if (world == null)
            {
                world = cachedWorld;
            }

            if (originalCharacter == null)
            {
                originalCharacter = _cachedPreviewCharacter;
            }

            Entity currentCharacter = originalCharacter;
            AnimatableComponent currentHumanoidHipsComponent =
                currentCharacter.GetComponentInChildren<AnimatableComponent>();
            HumanoidComponent currentRootHumanoid = currentCharacter.GetComponentInChildren<HumanoidComponent>();

            // A character without a humanoid gets one on its entity, mapped with
            // AutoMapFromMotionLibraryConvention and set as its reference pose, so retargeting has
            // a humanoid on both sides.
            if (currentRootHumanoid == null)
            {
                currentRootHumanoid = currentCharacter.AddComponentIfNotExist<HumanoidComponent>();
                currentRootHumanoid.AutoMapFromMotionLibraryConvention();
                currentRootHumanoid.SetAsReferencePose();
            }

            AnimatableComponent cachedHumanoidHipsComponent =
                _cachedPreviewCharacter.GetComponentInChildren<AnimatableComponent>();
            HumanoidComponent cachedRootHumanoid = _cachedPreviewCharacter.GetComponentInChildren<HumanoidComponent>();

            // When a clip brings its own character, the world now holds both that character and
            // the cached one. Without a character argument, the cached character itself is added.
            world.AddEntityAsRoot(currentCharacter);

            if (previewClip == null)
            {
                world.OnDeserialize();
                return world;
            }

            world.AddClipPlayer(previewClip);
            world.OnDeserialize();

            // The clip drives the source character's animatable component, and the retargeting
            // layer set up next carries that pose over to the cached character's animatable
            // component.
            previewClip.SetMainTarget(currentHumanoidHipsComponent);
            world.SetActiveClip(previewClip);
            OnAddRetargetingConstraintSelected(previewClip,
                currentHumanoidHipsComponent, currentRootHumanoid, cachedHumanoidHipsComponent,
                cachedRootHumanoid);

            // Mirroring happens only on the first call that has a clip; later binds reuse the
            // mirrored objects.
            if (!_hasMirroredNewtonEntity)
            {
                rendererComposite.MirrorEntityInUnity(_cachedPreviewCharacter, previewCullingLayerName);
                _hasMirroredNewtonEntity = true;
            }

            return world;
        }

        private void CleanUpCachedWorld()
        {
            if (cachedWorld == null)
            {
                return;
            }

            cachedWorld.animation.Clear();
            IReadOnlyList<Entity> entities = cachedWorld?.Entities;

            if (entities == null)
            {
                return;
            }

            // Iterates a copy, because removing entities changes the world's list during the loop;
            // the cached character is the only entity kept.
            foreach (Entity entity in entities.ToList())
            {
                if (entity == _cachedPreviewCharacter)
                {
                    continue;
                }

                cachedWorld.Remove(entity);
            }
        }

        private void OnAddRetargetingConstraintSelected(AnimationClip clip,
            AnimatableComponent sourceAnimatable, HumanoidComponent sourceHumanoid,
            AnimatableComponent animatableComponent, HumanoidComponent humanoidComponent)
        {
            bool isNewLayer = false;

            // The clip's first existing TimeActionInstanceLayer is reused. Only when none exists
            // is a new one created and added at the end, so rebinding the same clip adds no second
            // layer.
            if (!(clip.GetLayers().FirstOrDefault(x => x is TimeActionInstanceLayer) is TimeActionInstanceLayer layer))
            {
                layer = new TimeActionInstanceLayer("Retargeting Layer");
                isNewLayer = true;
            }

            layer.mainTarget.component = sourceAnimatable;

            BaseAction action = layer.action;
            // The reference is keyed by the cached character's entity name, and its key is used
            // below to find that character's animatable binding.
            AnimatableReferenceKey newKey = action.AddOrEditReference(animatableComponent.entity.name);
            HumanoidRetargetingConstraint humanoidAdjustConstraint =
                action.GetFirstConstraintByType<HumanoidRetargetingConstraint>();

            // An existing retargeting constraint is reconfigured; a new one is added only when the
            // action has none.
            if (humanoidAdjustConstraint == null)
            {
                humanoidAdjustConstraint = new HumanoidRetargetingConstraint();
                action.AddConstraint(humanoidAdjustConstraint);
            }

            // Slot 1 points at the source humanoid through the layer's main target; slot 0 points
            // at the cached character's humanoid through the new reference key.
            humanoidAdjustConstraint.SetComponentReference(
                1,
                sourceAnimatable.GetPathForComponent(sourceHumanoid),
                "*MainTarget*");
            humanoidAdjustConstraint.SetComponentReference(
                0,
                animatableComponent.GetPathForComponent(humanoidComponent),
                newKey.Key);

            // Binds the animatable entry for that key to the cached character's animatable
            // component.
            layer.animatables.Find(x => x.key == newKey.Key).target.component = animatableComponent;

            if (isNewLayer)
            {
                clip.AddLayer(layer);
            }
        }

        /// <summary>
        /// Re-raises the composite's looping change with this renderer as sender.
        /// </summary>
        private void RendererComposite_OnPlaybackLoopingStateChanged(object sender, bool newLoopingState)
        {
            onPlaybackLoopingStateChanged?.Invoke(this, newLoopingState);
        }
    }
}
