/*
 * Fronts one animation preview by pairing an EntitiesPlayback, which drives a bound World's
 * animation, with a RenderTextureCameraBase, which renders it into a texture, so callers deal with
 * a single component. Transport calls such as play, pause, stop, seek, looping and idling pass
 * straight to the playback. Camera calls such as starting and stopping the render, positioning,
 * orbiting, tracking and snapshots pass straight to the camera. Awake subscribes to the playback's
 * time and looping events and re-raises them with this component as sender, and OnDestroy removes
 * those subscriptions. MirrorEntityInUnity links the two halves by making the mirrored entity's
 * hips the camera's tracked object.
 */
using System;
using EntityTypes;
using Entities.Animation;
using Entities.Animator;
using Entities.Persistence;
using Studio2.Scripts.Managers;
using Studio2.Scripts.UI.ColorManagement;
using Assets.Studio2.Scripts.Views.Entities3DView;
using Studio2.Scripts.Views.LibraryView.TileManagement;
using UnityEngine;

namespace Studio2.Scripts.Views.LibraryView.AssetVisualisation
{
    public class AnimationPreviewRendererComposite : MonoBehaviour
    {
        /// <summary>
        /// Both serialized references must be assigned in the inspector, because the members below
        /// dereference them without null checks.
        /// </summary>
        [SerializeField] private EntitiesPlayback playback;
        [SerializeField] private RenderTextureCameraBase renderTextureCamera;
        
        public event EventHandler<float> onPlaybackNormalizedTimeUpdated;
        public event EventHandler<bool> onPlaybackLoopingStateChanged;
        
        /// <summary>
        /// Reads through to the playback's variable on each access, so its value follows whatever
        /// the playback last set after play, pause or stop.
        /// </summary>
        public IEventVariable<bool> isAnimationPlaying => playback.isAnimationPlaying;
        
        void Awake()
        {
            playback.onPlaybackNormalizedTimeUpdated += Playback_OnPlaybackNormalizedTimeUpdated;
            playback.onPlaybackLoopingStateChanged += Playback_OnPlaybackLoopingStateChanged;
        }
        
        void OnDestroy()
        {
            playback.onPlaybackNormalizedTimeUpdated -= Playback_OnPlaybackNormalizedTimeUpdated;
            playback.onPlaybackLoopingStateChanged -= Playback_OnPlaybackLoopingStateChanged;

            // The pause and the render stop happen only if the animation is still playing when
            // this component is destroyed.
            if (isAnimationPlaying.Value)
            {
                playback.Pause();
                renderTextureCamera.StopRender();
            }
        }
        
        public void PlayAnimation()
        {
            playback.Play();
        }
        
        /// <summary>
        /// startingTime is wrapped in a TimeLong, and the playback seeks there before it starts
        /// playing.
        /// </summary>
        public void PlayAnimation(float startingTime)
        {
            playback.Play(new TimeLong(startingTime));
        }

        public void PauseAnimation()
        {
            // Guarded so that pausing a preview that is not playing never reaches the playback.
            if (isAnimationPlaying.Value)
            {
                playback.Pause();
            }
        }

        public void StopAnimating()
        {
            playback.Stop();
        }
        
        /// <summary>
        /// Replaces the playback's controller with one built for the given World;
        /// EntitiesPlayback.Bind shows how the playing state and looping are reset.
        /// </summary>
        public void BindAnimationToPlayback(World worldToBind)
        {
            playback.Bind(worldToBind);
        }
        
        public TimeLong GetCurrentPlayingTime()
        {
            return playback.GetCurrentPlayingTime();
        }

        public void MoveAnimationToNormalizedTime(float normalizedTime)
        {
            playback.GoToNormalizedTime(normalizedTime);
        }
        
        public void SetIdlingUpdateState(bool isEnabled)
        {
            playback.SetIdlingUpdateState(isEnabled);
        }

        public bool GetPlaybackLoopingState()
        {
            return playback.GetPlaybackLoopingState();
        }
        
        public void SetPlaybackLoopingState(bool isLooping)
        {
            playback.SetPlaybackLoopingState(isLooping);
        }

        public RenderTextureCameraBase GetRenderTextureCamera()
        {
            return renderTextureCamera;
        }
        
        public void StartRender()
        {
            renderTextureCamera.StartRender();
        }

        public void StopRender()
        {
            renderTextureCamera.StopRender();
        }
        
        public void SetDefaultCameraPositioning()
        {
            renderTextureCamera.SetDefaultCameraOffset();
        }

        /// <summary>
        /// Applies a tile's saved outer and inner pivot rotations and camera position; the default
        /// and current getters below return the same three values, so a view can be restored or
        /// saved.
        /// </summary>
        public void SetCameraPositioning(TilePreviewAttributes previewAttributes)
        {
            renderTextureCamera.SetCameraPositioning(previewAttributes.cameraPivotOuterObjectRotation,
                previewAttributes.cameraPivotInnerObjectRotation,
                previewAttributes.previewCameraPosition);
        }
        
        public void SetTrackingState(bool isTracking)
        {
            renderTextureCamera.SetTrackingState(isTracking);
        }

        public void RotateCameraAroundPivot(Vector2 movementDelta)
        {
            renderTextureCamera.RotateCameraAroundPivot(movementDelta);
        }
        
        public Vector3 GetDefaultCameraPivotOuterContainerRotationOffset()
        {
            return renderTextureCamera.DefaultCameraPivotOuterContainerRotationOffset;
        }
        
        public Vector3 GetDefaultCameraPivotInnerContaineRotationOffset()
        {
            return renderTextureCamera.DefaultCameraPivotInnerContaineRotationOffset;
        }
        
        public Vector3 GetDefaultCameraOffsetPosition()
        {
            return renderTextureCamera.DefaultCameraOffsetPosition;
        }
        
        public Vector3 GetCurrentCameraPivotOuterContainerRotationOffset()
        {
            return renderTextureCamera.CurrentCameraPivotOuterContainerRotationOffset;
        }
        
        public Vector3 GetCurrentCameraPivotInnerContaineRotationOffset()
        {
            return renderTextureCamera.CurrentCameraPivotInnerContaineRotationOffset;
        }
        
        public Vector3 GetCurrentCameraPosition()
        {
            return renderTextureCamera.CurrentCameraPosition;
        }
        
        public Texture2D GetTexture2DSnapshotOfRenderTexture()
        {
            return renderTextureCamera.GetTexture2DSnapshotOfRenderTexture();
        }

        /// <summary>
        /// Starts rendering and hands back the camera's render texture in one call, which the
        /// fullscreen renderer uses after a successful bind.
        /// </summary>
        public RenderTexture StartRenderAndGetRenderTexture()
        {
            return renderTextureCamera.StartRenderAndGetRenderTexture();
        }

        public bool IsRenderEnabled()
        {
            return renderTextureCamera.isRenderEnabled;
        }
        
        /// <summary>
        /// Converts the library entity into Unity objects on the given culling layer, coloured with
        /// the ActorProfile01 studio colour, then makes the returned hips the camera's tracked
        /// object so that SetTrackingState follows this actor.
        /// </summary>
        public void MirrorEntityInUnity(Entities.Entity entityToVisualize, string cullingLayerToSetItTo)
        {
            var mirroredEntityHips = EntityVisualizer.Instance.ConvertLibraryEntityToUnityAndReturnHips(
                entityToVisualize, cullingLayerToSetItTo, StudioColorManager.GetColor(StudioColorTags.ActorProfile01));

            renderTextureCamera.SetCameraTrackedObject(mirroredEntityHips);
        }
        
        /// <summary>
        /// Time updates are not re-raised inline: the invoke is handed to
        /// AsyncThread.RunOnMainThread, so listeners may run after the playback has already moved
        /// on.
        /// </summary>
        void Playback_OnPlaybackNormalizedTimeUpdated(object sender, float normalizedTime)
        {
            AsyncThread.RunOnMainThread(() =>
            {
                onPlaybackNormalizedTimeUpdated?.Invoke(this, normalizedTime);
            });
        }
        
        /// <summary>
        /// Looping changes are re-raised directly on the calling thread, with this component as
        /// sender.
        /// </summary>
        void Playback_OnPlaybackLoopingStateChanged(object sender, bool newLoopingState)
        {
            onPlaybackLoopingStateChanged?.Invoke(this, newLoopingState);
        }
    }
}
