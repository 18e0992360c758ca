/*
 * Fetches Motion Library animation clips through IMotionLibraryManager and keeps them in two
 * per-asset caches, one for full clips and one for preview clips. After a successful fetch, each
 * asset is downloaded only once for each kind. Downloaded clips have their play range moved
 * forward past the reference pose frames, and the number of frames skipped depends on the asset's
 * frame rate. Preview clips get this shift only when their duration is under five.
 * IsAnimationPreviewDownloaded reports whether a preview clip is already cached.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Entities.Animation;
using Entities.Helper;
using EntityTypes;
using JalvorixSession.Interfaces;
using JalvorixSession.models;
using GarmeDor.models.ValueObjects;

namespace Studio2.Scripts.Views.LibraryView.AssetVisualisation
{
    public class LibraryAnimationProvider
    {
        readonly IMotionLibraryManager _motionLibraryManager;
        /// <summary>
        /// Both caches are keyed by asset id; they are kept apart because full and preview
        /// downloads are requested with a different flag and their clips must not be mixed.
        /// </summary>
        readonly Dictionary<AssetId, AnimationClip> _fullAnimationClipsCache = new Dictionary<AssetId, AnimationClip>();
        readonly Dictionary<AssetId, AnimationClip> _previewAnimationClipsCache = new Dictionary<AssetId, AnimationClip>();

        public LibraryAnimationProvider(IMotionLibraryManager motionLibraryManager)
        {
            _motionLibraryManager = motionLibraryManager;
        }

        public async Task<AnimationClip> GetAnimationClip(MotionLibraryAssetViewData motionLibraryAssetViewData)
        {
            AssetId assetId = motionLibraryAssetViewData.molibAssetMetaData.asset_id;

            // A cache hit returns the stored clip directly, without running UpdateClipPlayRange
            // again, because the clip was already shifted before it was stored.
            if (_fullAnimationClipsCache.ContainsKey(assetId))
            {
                return _fullAnimationClipsCache[assetId];
            }

            var animationClipDownloadTask = _motionLibraryManager.DownloadMotionLibraryAnimationAsync(assetId, false);
            AnimationClip downloadedAnimationClip = await animationClipDownloadTask;

            // Adjust the play range to skip the reference pose embedded in MoLib clips.
            UpdateClipPlayRange(ref downloadedAnimationClip, motionLibraryAssetViewData.molibAssetMetaData.fps);
            
            // Checked again after the await because another call for the same asset may have
            // stored a clip in the meantime, and Dictionary.Add would throw on a duplicate key; in
            // that case the later clip is returned but not cached.
            if (!_fullAnimationClipsCache.ContainsKey(assetId) &&
                animationClipDownloadTask.Status != TaskStatus.Canceled && animationClipDownloadTask.Status != TaskStatus.Faulted)
            {
                _fullAnimationClipsCache.Add(assetId, downloadedAnimationClip);
            }

            return downloadedAnimationClip;
        }
        
        public async Task<AnimationClip> GetAnimationPreviewClip(MotionLibraryAssetViewData motionLibraryAssetViewData)
        {
            AssetId assetId = motionLibraryAssetViewData.molibAssetMetaData.asset_id;
            
            if (_previewAnimationClipsCache.ContainsKey(assetId))
            {
                return _previewAnimationClipsCache[assetId];
            }

            var animationClipDownloadTask = _motionLibraryManager.DownloadMotionLibraryAnimationAsync(assetId, true);
            AnimationClip downloadedAnimationClip = await animationClipDownloadTask;

            // Only apply shifting to clips with a duration less than five seconds to make sure valid preview clips that
            // contain the reference pose are getting shifted on only
            if (downloadedAnimationClip.GetDuration() < 5f)
            {
                UpdateClipPlayRange(ref downloadedAnimationClip, motionLibraryAssetViewData.molibAssetMetaData.fps);
            }
            
            if (!_previewAnimationClipsCache.ContainsKey(assetId) &&
                animationClipDownloadTask.Status != TaskStatus.Canceled && animationClipDownloadTask.Status != TaskStatus.Faulted)
            {
                _previewAnimationClipsCache.Add(assetId, downloadedAnimationClip);
            }

            return downloadedAnimationClip;
        }

        public bool IsAnimationPreviewDownloaded(MotionLibraryAssetViewData assetViewData)
        {
            return _previewAnimationClipsCache.ContainsKey(assetViewData.molibAssetMetaData.asset_id);
        }
        
        /// <summary>
        /// Example: a 60 fps clip whose play range starts at frame 0 skips 2 frames, so the range
        /// becomes frame 2 at the 60 fps rate up to the unchanged end time. A frame rate outside
        /// the table throws before SetPlayRange; since both callers shift before caching, the
        /// exception leaves the Get method and nothing is cached.
        /// </summary>
        void UpdateClipPlayRange(ref AnimationClip animationClip, int assetFps)
        {
            // Skip the reference pose frames at the start of the clip, using the
            // asset's fps to work out how many frames to skip.
            int frameToSkipFrom = animationClip.GetPlayRangeStartTime().GetFrame() + GetRefPoseFramesToSkip(assetFps);
            
            // Update the clip playback range to start after the reference pose.
            animationClip.SetPlayRange(new TimeRangeLong(new TimeLong(frameToSkipFrom, new TimeFrameRate(assetFps).rate),animationClip.GetPlayRangeEndTime()));
        }

        int GetRefPoseFramesToSkip(int assetFps)
        {
            switch (assetFps)
            {
                case 30:
                    return 1;
                case 60:
                    return 2;
                case 100:
                    return 3;
                case 120:
                    return 4;
                default:
                    throw new NotImplementedException($"Ref pose frames to skip not defined for {assetFps} fps clips");
            }
        }
    }
}
