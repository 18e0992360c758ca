/*
 * Runs one shared, live animated preview for whichever library tile is hovered.
 * DownloadAndStartPreviewOfTile records the tile as current and fetches its clip, showing the
 * tile's loading bar only when the fetch isn't already done. It then binds the clip through the
 * base class, waits briefly, hands the live render texture to the tile, and restores the playback
 * time and camera kept in the tile's previewAttributes. StopPreviewOfTile saves the time and
 * camera back, swaps in a snapshot as the static thumbnail and stops rendering.
 * currentLibraryTileEntry is the shared guard: stopping or pausing clears it, so a start still
 * waiting on an older tile gives up.
 */
using System;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers;
using EntityTypes;
using Entities.Animation;
using JalvorixSession.Interfaces;
using JalvorixSession.models;
using Serilog;
using Entities.Abstractions.Helper;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Views.LibraryView.LibraryAssetEntry;
using Studio2.Scripts.Views.LibraryView.TileManagement;
using UnityEngine;
using UnityEngine.EventSystems;
using AnimationClip = Entities.Animation.AnimationClip;

namespace Studio2.Scripts.Views.LibraryView.AssetVisualisation
{
    public class LibraryTilesPreviewRenderer : PreviewRendererBase
    {
        private static LibraryTilesPreviewRenderer instance;
        /// <summary>
        /// Returns the stored instance, else the first one found in the scene, else creates a new
        /// GameObject. AddComponent runs Awake at once, and Awake stores the new component in
        /// instance, so the getter returns it even on that first call.
        /// </summary>
        public static LibraryTilesPreviewRenderer Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<LibraryTilesPreviewRenderer>();

                    if (instance == null)
                    {
                        GameObject tilesPreviewRenderer = new GameObject("LibraryTilesPreviewRenderer");
                        tilesPreviewRenderer.AddComponent<LibraryTilesPreviewRenderer>();
                    }
                }

                return instance;
            }
        }



        /// <summary>
        /// Layer name the base class uses when it mirrors the preview character into Unity.
        /// </summary>
        protected override string previewCullingLayerName => TILES_PREVIEW_CULLING_LAYER_NAME;

        private const string TILES_PREVIEW_CULLING_LAYER_NAME = "MoLibTilePreview";

        /// <summary>
        /// Delay between binding a clip and handing the render texture to the tile; the current
        /// tile is checked again after it.
        /// </summary>
        private const int MILLISECONDS_WAITING_TIME_BEFORE_RENDERING_PLAYING_ANIMATION = 100;

        /// <summary>
        /// Tile whose preview is wanted right now, or null when there is none. It is compared by
        /// reference with the tile a pending start belongs to.
        /// </summary>
        private LibraryTileEntry currentLibraryTileEntry;

        private Serilog.ILogger _logger;
        
        protected override void Awake()
        {
            base.Awake();
            // Set here as well as in the getter, so a renderer placed in the scene becomes the
            // instance without a search.
            instance = this;
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<LibraryTilesPreviewRenderer>().WithUnityContext(this);

        }

        /// <summary>
        /// The pause goes through the override below, so this also clears currentLibraryTileEntry.
        /// </summary>
        public void StopAnimatingAndClearTileStateData()
        {
            rendererComposite.StopRender();
            PauseAnimation();
        }

        public async Task DownloadAndStartPreviewOfTile(TilePreviewArgs tilePreviewArgs)
        {
            // Recorded before any await. A stop, or another tile's start, during the download
            // replaces it, and the later check in SetAndStartTileAnimation then abandons this
            // tile.
            currentLibraryTileEntry = tilePreviewArgs.tileEntry;
            AnimationClip animationClip = await DownloadTilePreview(tilePreviewArgs);

            // A null clip means the download failed, and the tile has already been marked with an
            // error.
            if (animationClip != null)
            {
                await StartTilePreview(animationClip, tilePreviewArgs);
            }
        }
        
        private async Task<AnimationClip> DownloadTilePreview(TilePreviewArgs tilePreviewArgs)
        {
            LibraryTileEntry targetTile = tilePreviewArgs.tileEntry;
            rendererComposite.PauseAnimation();
            rendererComposite.StopRender();

            // The task is checked before awaiting, so an already completed request never shows the
            // loading bar.
            var animationPreviewResultTask = animationProvider.GetAnimationPreviewClip(targetTile.value);

            if (!animationPreviewResultTask.IsCompleted)
            {
                targetTile.previewComponent.StartFillingLoadingBar();
            }

            try
            {
                AnimationClip previewClip = await animationPreviewResultTask;
                return previewClip;
            }
            catch (Exception e)
            {
                // A failure is logged with the asset metadata and flagged on the tile with
                // UpdateTilePreviewError(false). Null is returned instead of rethrowing.
                _logger.Error<MotionLibraryAssetViewData.MolibAssetMetaData>(e, "Motion Library asset {@asset} animation download failed",targetTile.value.molibAssetMetaData);
                targetTile.UpdateTilePreviewError(false);
            }

            return null;
        }
        
        private async Task StartTilePreview(AnimationClip animationClip, TilePreviewArgs tilePreviewArgs)
        {
            LibraryTileEntry targetTileEntry = tilePreviewArgs.tileEntry;

            try
            {
                // The pointer may have left the tile during the download; in that case nothing is
                // bound, the camera isn't touched and the loading bar isn't hidden here.
                if (!targetTileEntry.IsHovering)
                {
                    return;
                }

                await SetAndStartTileAnimation(targetTileEntry,
                    animationClip, GetPreviewPlaybackStartTime(animationClip, tilePreviewArgs));

                if (targetTileEntry == null)
                {
                    return;
                }

                // On a tile's first preview, the default camera is applied and stored in
                // previewAttributes. hasCameraMoved then marks the stored values as valid, so
                // later previews reuse the camera that StopPreviewOfTile saved.
                if (!tilePreviewArgs.previewAttributes.hasCameraMoved)
                {
                    rendererComposite.SetDefaultCameraPositioning();
                    tilePreviewArgs.previewAttributes.cameraPivotOuterObjectRotation = rendererComposite.GetDefaultCameraPivotOuterContainerRotationOffset();
                    tilePreviewArgs.previewAttributes.cameraPivotInnerObjectRotation = rendererComposite.GetDefaultCameraPivotInnerContaineRotationOffset();
                    tilePreviewArgs.previewAttributes.previewCameraPosition = rendererComposite.GetDefaultCameraOffsetPosition();
                    tilePreviewArgs.previewAttributes.hasCameraMoved = true;
                }

                if (targetTileEntry.previewComponent != null)
                {
                    targetTileEntry.previewComponent.StopAndHideLoadingBar();
                }
                rendererComposite.SetCameraPositioning(tilePreviewArgs.previewAttributes);
                // Success is reported as UpdateTilePreviewError(true); both failure paths pass
                // false.
                targetTileEntry.UpdateTilePreviewError(true);
                
            }
            catch (Exception e)
            {
                _logger.Error<MotionLibraryAssetViewData.MolibAssetMetaData>(e, "Binding animation to playback failed for asset {@asset}", targetTileEntry.value.molibAssetMetaData);
                targetTileEntry.UpdateTilePreviewError(false);
            }
        }

        private static TimeLong GetPreviewPlaybackStartTime(AnimationClip animationClip,
            TilePreviewArgs tilePreviewArgs)
        {
            // Calculate a time that is 50% of the animation for preview thumbnails
            if (tilePreviewArgs.previewAttributes.playbackTime == TimeLong.zero)
            {
                // A stored time of zero counts as unset. For a play range of 2 s to 6 s, the start
                // becomes 4 s and is stored, so a preview stopped at exactly zero also restarts
                // from the midpoint.
                TimeLong startTime = animationClip.GetPlayRangeStartTime();
                TimeLong endTime = animationClip.GetPlayRangeEndTime();
                TimeLong playheadPositionToUse = new((startTime + endTime) * 0.5);
                tilePreviewArgs.previewAttributes.playbackTime = playheadPositionToUse;
            }

            return tilePreviewArgs.previewAttributes.playbackTime;
        }
        
        public void StopPreviewOfTile(MotionLibraryTilesManager tileElementsManager, TilePreviewArgs tilePreviewArgs)
        {
            // A null manager returns before anything is cleared or saved.
            if (tileElementsManager == null)
            {
                return;
            }
            // Clearing the current tile makes any pending SetAndStartTileAnimation for it return
            // before it shows the render.
            currentLibraryTileEntry = null;

            // The time and camera are written back into the tile's previewAttributes, so the next
            // hover resumes from the same frame and view.
            tilePreviewArgs.previewAttributes.playbackTime = rendererComposite.GetCurrentPlayingTime();
            tilePreviewArgs.previewAttributes.cameraPivotOuterObjectRotation = rendererComposite.GetCurrentCameraPivotOuterContainerRotationOffset();
            tilePreviewArgs.previewAttributes.cameraPivotInnerObjectRotation = rendererComposite.GetCurrentCameraPivotInnerContaineRotationOffset();
            tilePreviewArgs.previewAttributes.previewCameraPosition = rendererComposite.GetCurrentCameraPosition();

            // A snapshot is taken only when this tile's clip has been downloaded and the renderer
            // is still rendering.
            bool isTileEntryDarkForPreviewButNotGenerated =
                tilePreviewArgs.tileEntry != null && animationProvider.IsAnimationPreviewDownloaded(tilePreviewArgs.tileEntry.value) && rendererComposite.IsRenderEnabled();
            
            if (isTileEntryDarkForPreviewButNotGenerated)
            {
                // The previous thumbnail texture is destroyed before its dictionary slot receives
                // the new snapshot, so replaced textures don't pile up.
                Destroy(tileElementsManager.generatedStaticThumbnails[tilePreviewArgs.tileEntry]);
                Texture2D renderedTexture = rendererComposite.GetTexture2DSnapshotOfRenderTexture();
                tileElementsManager.generatedStaticThumbnails[tilePreviewArgs.tileEntry] = renderedTexture;
                tilePreviewArgs.tileEntry.previewComponent.SetTextureToThumbnail(renderedTexture);
            }

            StopAnimatingAndClearTileStateData();
        }

        private async Task SetAndStartTileAnimation(LibraryTileEntry targetTileEntry,
            AnimationClip animationClip, TimeLong animationStartTime)
        {
            
            //Indicates singular nature of LibraryTilesPreviewRenderer
            if (currentLibraryTileEntry == null || currentLibraryTileEntry != targetTileEntry)
            {
                return;
            }

            // BindAnimationToPlayback returns false before the base world is initialised, and then
            // no render texture is shown. StartTilePreview still goes on to set the camera and
            // hide the loading bar.
            if (!BindAnimationToPlayback(animationClip, targetTileEntry.value, animationClip.targetReferenceMetaData, animationStartTime))
            {
                return;
            }
            
            // The check after the delay matters because the pointer can leave, or another tile can
            // start, during these 100 ms.
            await Task.Delay(MILLISECONDS_WAITING_TIME_BEFORE_RENDERING_PLAYING_ANIMATION);
            
            //Indicates singular nature of LibraryTilesPreviewRenderer
            if (currentLibraryTileEntry == null || currentLibraryTileEntry != targetTileEntry)
            {
                return;
            }
            
            // The tile shows the live render texture itself; StopPreviewOfTile later replaces it
            // with a static snapshot.
            targetTileEntry.previewComponent.SetTextureToThumbnail(rendererComposite.StartRenderAndGetRenderTexture());
        }

        /// <summary>
        /// Every pause, including one from SetAnimationPlay(false), also drops the current tile, so
        /// pending starts abort.
        /// </summary>
        public override void PauseAnimation()
        {
            base.PauseAnimation();
            currentLibraryTileEntry = null;
        }
    }
}
