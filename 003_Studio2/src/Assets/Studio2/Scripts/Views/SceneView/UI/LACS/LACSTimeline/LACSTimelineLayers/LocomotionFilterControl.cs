/*
 * Lets one timeline layer show and edit the segments of two feet. It holds a left and a right foot
 * entry manager and re-raises their add, fill, split, edit and moving requests as its own events,
 * always with itself as sender. Layout calls (duration, UI scale, pixels per second) go to both
 * managers. The trimmed edges are kept as properties and applied as RectMask2D padding. Changes to
 * the duration or the trims raise the base value-changed notification.
 */
using System;
using System.Collections.Generic;
using Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LACSTimelineMVP;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline
{
    public class LocomotionFilterControl : SerializedPropertyBase
    {
        [SerializeField]
        private FootLocomotionEntryManager leftFootEntryManager;

        [SerializeField]
        private FootLocomotionEntryManager rightFootEntryManager;

        [SerializeField]
        private RectMask2D rectMask2D;

        private List<FootLocomotionEntryManager> footLocomotionEntryManagers;

        protected override void Awake()
        {
            base.Awake();

            // The list order, left then right, is what lets UpdateLocomotionSegments pick a
            // manager by the foot's integer value.
            footLocomotionEntryManagers = new List<FootLocomotionEntryManager>
            {
                leftFootEntryManager,
                rightFootEntryManager
            };

            // Both feet share the same five handlers, so a listener on this control sees this
            // control as sender and cannot tell the feet apart from the sender alone.
            leftFootEntryManager.onSegmentMovingRequest += FootEntryManagerOnSegmentMovingRequest;
            leftFootEntryManager.onEditSegmentRequest += FootEntryManagerOnEditSegmentRequest;
            leftFootEntryManager.onAddSegmentRequest += FootEntryManager_OnAddSegmentRequest;
            leftFootEntryManager.onFillSegmentRequest += FootEntryManager_OnFillSegmentRequest;
            leftFootEntryManager.onSplitSegmentRequest += FootEntryManager_OnSplitSegmentRequest;

            rightFootEntryManager.onSegmentMovingRequest += FootEntryManagerOnSegmentMovingRequest;
            rightFootEntryManager.onEditSegmentRequest += FootEntryManagerOnEditSegmentRequest;
            rightFootEntryManager.onAddSegmentRequest += FootEntryManager_OnAddSegmentRequest;
            rightFootEntryManager.onFillSegmentRequest += FootEntryManager_OnFillSegmentRequest;
            rightFootEntryManager.onSplitSegmentRequest += FootEntryManager_OnSplitSegmentRequest;
        }

        private void OnDestroy()
        {
            // Each subscription made in Awake is removed here, with the same handler, so a
            // destroyed control is no longer called by either manager.
            leftFootEntryManager.onSegmentMovingRequest -= FootEntryManagerOnSegmentMovingRequest;
            leftFootEntryManager.onEditSegmentRequest -= FootEntryManagerOnEditSegmentRequest;
            leftFootEntryManager.onAddSegmentRequest -= FootEntryManager_OnAddSegmentRequest;
            leftFootEntryManager.onFillSegmentRequest -= FootEntryManager_OnFillSegmentRequest;
            leftFootEntryManager.onSplitSegmentRequest -= FootEntryManager_OnSplitSegmentRequest;

            rightFootEntryManager.onSegmentMovingRequest -= FootEntryManagerOnSegmentMovingRequest;
            rightFootEntryManager.onEditSegmentRequest -= FootEntryManagerOnEditSegmentRequest;
            rightFootEntryManager.onAddSegmentRequest -= FootEntryManager_OnAddSegmentRequest;
            rightFootEntryManager.onFillSegmentRequest -= FootEntryManager_OnFillSegmentRequest;
            rightFootEntryManager.onSplitSegmentRequest -= FootEntryManager_OnSplitSegmentRequest;
        }

        /// <summary>
        /// Marks the layer as having a locomotion filter; nothing shown ever sets the flag back to
        /// false. Both feet then get the total layer duration, and the value-changed notification
        /// goes out last, so bound views read the new state.
        /// </summary>
        public void SetLocomotionData(float tld)
        {
            HasLocomotionFilter = true;
            
            leftFootEntryManager.SetTotalLayerDuration(tld);
            rightFootEntryManager.SetTotalLayerDuration(tld);

            RaiseOnValueChanged();
        }

        public void UpdateLocomotionSegments(LocomotionSegmentsUpdatedEventArgs eventArgs)
        {
            // The foot's integer value indexes the two-item list, so the cast picks the manager at
            // that position; any value outside 0 to 1 makes the List indexer throw
            // ArgumentOutOfRangeException.
            footLocomotionEntryManagers[(int)eventArgs.Foot].UpdateSegments(eventArgs);
        }

        public event EventHandler<SegmentEditRequestEventArgs> onSegmentMovingRequest;

        public event EventHandler<SegmentEditRequestEventArgs> onSegmentMoveRequest;

        private void FootEntryManager_OnAddSegmentRequest(object sender, SegmentAddRequestEventArgs e)
        {
            onSegmentAddRequest?.Invoke(this, e);
        }

        private void FootEntryManager_OnFillSegmentRequest(object sender, SegmentAddRequestEventArgs e)
        {
            onSegmentFillRequest?.Invoke(this, e);
        }

        private void FootEntryManager_OnSplitSegmentRequest(object sender, SegmentAddRequestEventArgs e)
        {
            onSegmentSplitRequest?.Invoke(this, e);
        }

        /// <summary>
        /// Edit requests from either foot are re-raised as onSegmentMoveRequest, while moving
        /// requests go to onSegmentMovingRequest.
        /// </summary>
        private void FootEntryManagerOnEditSegmentRequest(object sender, SegmentEditRequestEventArgs e)
        {
            onSegmentMoveRequest?.Invoke(this, e);
        }

        private void FootEntryManagerOnSegmentMovingRequest(object sender, SegmentEditRequestEventArgs e)
        {
            onSegmentMovingRequest?.Invoke(this, e);
        }

        public event EventHandler<SegmentAddRequestEventArgs> onSegmentAddRequest;
        public event EventHandler<SegmentAddRequestEventArgs> onSegmentFillRequest;
        public event EventHandler<SegmentAddRequestEventArgs> onSegmentSplitRequest;

        public bool HasLocomotionFilter { get; private set; }

        public float TrimmedRightValue { get; private set; }
        public float TrimmedLeftValue { get; private set; }

        private float uiScale = 1;

        /// <summary>
        /// The scale is stored and then passed unchanged to both feet.
        /// </summary>
        public void UpdateUIScale(float scale)
        {
            uiScale = scale;

            leftFootEntryManager.UpdateUIScale(uiScale);
            rightFootEntryManager.UpdateUIScale(uiScale);
        }

        public void UpdatePixelsPerSecond(float pps)
        {
            leftFootEntryManager.UpdatePixelsPerSecond(pps);
            rightFootEntryManager.UpdatePixelsPerSecond(pps);
        }

        /// <summary>
        /// RectMask2D padding is a Vector4 of left, bottom, right and top, so edges.x becomes the
        /// left padding and edges.y the right, and the top and bottom stay as they were. Writing
        /// the whole vector back is needed because padding is a struct. For edges (40, 25), 40
        /// pixels are masked on the left and 25 on the right.
        /// </summary>
        public void SetTrimmedEdgesValues(Vector2 edges)
        {
            var pad = rectMask2D.padding;
            pad.x = edges.x;
            pad.z = edges.y;

            rectMask2D.padding = pad;

            TrimmedLeftValue = edges.x;
            TrimmedRightValue = edges.y;
            
            RaiseOnValueChanged();
        }
    }
}
