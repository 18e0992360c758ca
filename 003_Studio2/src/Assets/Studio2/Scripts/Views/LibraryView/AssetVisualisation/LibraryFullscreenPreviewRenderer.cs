/*
 * Drives the single fullscreen Motion Library preview, which renders on its own culling layer
 * through the composite that PreviewRendererBase supplies. StartFullScreenPreviewOfTile stops
 * rendering, resets the camera, fetches the full clip from the animation provider and binds it.
 * The BindAnimationToPlayback override then starts rendering only when the base bind allows
 * playback. SetFullScreenPreviewPlaying switches rendering and playback together, and the
 * composite's normalized time updates are re-raised with this renderer as sender.
 */
using System;
using JalvorixSession.models;
using Entities.Animation;
using Studio2.Scripts.Views.LibraryView.TileManagement;
using UnityEngine;
using EntityTypes;
using System.Threading.Tasks;

namespace Studio2.Scripts.Views.LibraryView.AssetVisualisation
{
    public class LibraryFullscreenPreviewRenderer : PreviewRendererBase
    {
        static LibraryFullscreenPreviewRenderer instance;

        const string FULLSCREEN_PREVIEW_CULLING_LAYER_NAME = "MoLibFullscreenPreview";
        
        /// <summary>
        /// Lazy lookup: an instance already in the scene is found first; otherwise a new GameObject
        /// gets the component. Unity runs Awake during AddComponent on an active object, and
        /// Awake's assignment to instance is what makes this getter return the new renderer.
        /// </summary>
        public static LibraryFullscreenPreviewRenderer Instance
        {
            get
            {   
                // When the renderer's playback doesn't exist yet, lazy instantiate it
                if (instance == null)
                {
                    instance = FindObjectOfType<LibraryFullscreenPreviewRenderer>();
                    
                    if(instance == null)
                        new GameObject("LibraryFullscreenPreviewRenderer").AddComponent<LibraryFullscreenPreviewRenderer>();
                }

                return instance;
            }
        }

        public event EventHandler<float> onPlaybackNormalizedTimeUpdated;
        
        public IEventVariable<bool> isFullscreenPreviewPlaying => rendererComposite.isAnimationPlaying;
        
        protected override string previewCullingLayerName => FULLSCREEN_PREVIEW_CULLING_LAYER_NAME;
        
        protected override void Awake()
        {
            base.Awake();
            
            // Assigned here rather than only in the getter, so a renderer already placed in the
            // scene registers itself; another renderer's Awake would replace the static reference.
            instance = this;
            rendererComposite.onPlaybackNormalizedTimeUpdated += RendererCompositeOnPlaybackTimeUpdated;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            
            rendererComposite.onPlaybackNormalizedTimeUpdated -= RendererCompositeOnPlaybackTimeUpdated;
        }

        /// <summary>
        /// The cast throws InvalidCastException if the composite's camera is any other
        /// RenderTextureCameraBase subclass.
        /// </summary>
        public void SetFullScreenPreviewRenderTexture(RenderTexture fullScreenPreviewRenderTexture)
        {
            ((RenderTextureCameraWithInjectedRenderTexture) rendererComposite.GetRenderTextureCamera())
                .SetRenderTexture(fullScreenPreviewRenderTexture);
        }

        public async Task StartFullScreenPreviewOfTile(MotionLibraryAssetViewData motionLibraryAssetViewData)
        {
            rendererComposite.StopRender();
            rendererComposite.SetDefaultCameraPositioning();

            // After the first fetch the full clip comes from the provider's cache; an unsupported
            // frame rate makes this await throw, and rendering stays stopped.
            var animationClip = await animationProvider.GetAnimationClip(motionLibraryAssetViewData);

            // The take metadata passed on is the clip's own targetReferenceMetaData.
            BindAnimationToPlayback(animationClip, motionLibraryAssetViewData, animationClip.targetReferenceMetaData);
        }

        public void SetFullScreenPreviewPlaying(bool play)
        {
            if (play)
            {
                rendererComposite.StartRender();
            }
            else
            {
                rendererComposite.StopRender();
            }
            
            // Rendering is switched before playback, whether the preview is starting or stopping.
            SetAnimationPlay(play);
        }
        
        public void SetIdlingUpdateState(bool state)
        {
            rendererComposite.SetIdlingUpdateState(state);
        }

        public void SetCameraActorFollowState(bool isFollowingActor)
        {
            rendererComposite.SetTrackingState(isFollowingActor);
        }
        
        protected override bool BindAnimationToPlayback(AnimationClip animationClip, MotionLibraryAssetViewData motionLibraryAssetViewData, TakeMetaData takeMetaData, TimeLong animationStartTime = new TimeLong())
        {
            var shouldAllowPlayback = base.BindAnimationToPlayback(animationClip, motionLibraryAssetViewData, takeMetaData, animationStartTime);

            if (!shouldAllowPlayback) return false;

            rendererComposite.StartRenderAndGetRenderTexture();
            
            return true;
        }
        
        void RendererCompositeOnPlaybackTimeUpdated(object sender, float normalizedTime)
        {
            onPlaybackNormalizedTimeUpdated?.Invoke(this, normalizedTime);
        }
    }
}
