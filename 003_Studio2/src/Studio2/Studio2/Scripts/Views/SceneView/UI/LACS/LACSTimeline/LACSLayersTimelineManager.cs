using Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LACSTimelineMVP;
using Studio2.Scripts.Models;
using System;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline
{
    /// <summary>
    /// Forwards every per-layer entry event upward, re-raised with this manager as sender, so
    /// listeners can tell the originating layer only from the event args.
    /// </summary>
    public class LACSLayersTimelineManager : EntryGenericInstancer<LACSLayerEntry>
    {
        public RectTransform layersRectTransform { get; private set; }

        public event EventHandler<float> onEntryCreated;
        public event EventHandler onUpdateVisualsRequested;
        public event EventHandler<UILayer> onFootGizmosRequested;

        //private layer has changed parameters, so Locomotion needed updating with latest data
        public event EventHandler onLocomotionNeedsUpdate;

        //GUI event from a segment that is selected and is being dragged
        public event EventHandler<LayerSegmentEditRequestEventArgs> onSegmentMovingRequest;

        //GUI event from a segment that is selected and dragged, informing the master controller that a request to move a segment needs to be handled
        public event EventHandler<LayerSegmentEditRequestEventArgs> onSegmentMoveRequest;

        //GUI event from a segment that has requested to be removed
        public event EventHandler<LayerSegmentEditRequestEventArgs> onSegmentRemoveRequest;

        //GUI event from the layer informing the main class it has a request to add a segment
        public event EventHandler<LayerSegmentAddRequestEventArgs> onSegmentAddRequest;

        //GUI event from the layer informing the main class it has a request to fill a layer (from the context menu)
        public event EventHandler<LayerSegmentAddRequestEventArgs> onSegmentFillRequest;

        //GUI event from the layer informing the main class it has a request to split a segment
        public event EventHandler<LayerSegmentAddRequestEventArgs> onSegmentSplitRequest;

        //Layer sent data to the main controller informing the parent it needs to update a specific layer
        public event EventHandler<UpdateLocomotionSegmentsEventArgs> onUpdateLocomotionSegmentsRequest;

        //Layer requested would like to be moved to a new location (also contains layer type)
        public event EventHandler<LayerEditEventArgs> onLayerMoveRequest;

        //Layer has a request to change its edit type
        public event EventHandler<LayerEditEventArgs> onLayerTrimRequest;

        /// <summary>
        /// layersRectTransform stays null until this Awake has run.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            layersRectTransform = UnityHelper.GetRectTransform(this);
        }

        /// <summary>
        /// Pushes the same view window to every entry; with no entries it does nothing.
        /// </summary>
        public void UpdateVisuals(float ViewStartTime, float pixelsPerSecond, float ViewTimeZeroPositionOffset)
        {
            foreach (LACSLayerEntry entry in entries)
                entry.UpdateVisuals(ViewStartTime, pixelsPerSecond, ViewTimeZeroPositionOffset);
        }

        protected override void OnEntryToBeCreated(LACSLayerEntry entry)
        {
            base.OnEntryToBeCreated(entry);
            entry.onParametersChanged += Entry_onParametersChanged;
            entry.onFootGizmosRequested += Entry_onFootGizmosRequested;
            entry.onLocomotionNeedsUpdate += Entry_onLocomotionNeedsUpdate;
            entry.onSegmentMovingRequest += EntryOnSegmentMovingRequest;
            entry.onSegmentMoveRequest += Entry_onSegmentMoveRequest;
            entry.onSegmentRemoveRequest += Entry_onSegmentRemoveRequest;
            entry.onSegmentAddRequest += Entry_onSegmentAddRequest;
            entry.onSegmentFillRequest += Entry_onSegmentFillRequest;
            entry.onSegmentSplitRequest += Entry_onSegmentSplitRequest;
            entry.onUpdateLocomotionSegmentsRequest += Entry_onUpdateLocomotionSegmentsRequest;
            entry.onLayerMoveRequest += Entry_onLayerMoveRequest;
            entry.onLayerTrimRequest += Entry_onLayerTrimRequest;
            // Reports entries.Count as read inside the creation hook, after the entry's handlers
            // are attached; the int count is converted to float for the event.
            onEntryCreated?.Invoke(this, entries.Count);
        }

        /// <summary>
        /// Must remove exactly the handlers added in OnEntryToBeCreated; any handler left attached
        /// would keep forwarding events from a destroyed entry. onEntryCreated has no matching
        /// destroy event.
        /// </summary>
        protected override void OnEntryToBeDestroyed(LACSLayerEntry entry)
        {
            base.OnEntryToBeDestroyed(entry);
            entry.onParametersChanged -= Entry_onParametersChanged;
            entry.onFootGizmosRequested -= Entry_onFootGizmosRequested;
            entry.onLocomotionNeedsUpdate -= Entry_onLocomotionNeedsUpdate;
            entry.onSegmentMovingRequest -= EntryOnSegmentMovingRequest;
            entry.onSegmentMoveRequest -= Entry_onSegmentMoveRequest;
            entry.onSegmentRemoveRequest -= Entry_onSegmentRemoveRequest;
            entry.onSegmentAddRequest -= Entry_onSegmentAddRequest;
            entry.onSegmentFillRequest -= Entry_onSegmentFillRequest;
            entry.onSegmentSplitRequest -= Entry_onSegmentSplitRequest;
            entry.onUpdateLocomotionSegmentsRequest -= Entry_onUpdateLocomotionSegmentsRequest;
            entry.onLayerMoveRequest -= Entry_onLayerMoveRequest;
            entry.onLayerTrimRequest -= Entry_onLayerTrimRequest;
        }

        /// <summary>
        /// Carries no data: a parameter change on any one layer asks listeners for a full visual
        /// refresh, such as calling UpdateVisuals for all layers.
        /// </summary>
        private void Entry_onParametersChanged(object sender, EventArgs e)
        {
            onUpdateVisualsRequested?.Invoke(this, EventArgs.Empty);
        }

        private void Entry_onFootGizmosRequested(object sender, UILayer e)
        {
            onFootGizmosRequested?.Invoke(this, e);
        }

        private void Entry_onLocomotionNeedsUpdate(object sender, EventArgs e)
        {
            onLocomotionNeedsUpdate?.Invoke(this, EventArgs.Empty);
        }

        private void Entry_onLayerTrimRequest(object sender, LayerEditEventArgs e)
        {
            onLayerTrimRequest?.Invoke(this, e);
        }

        private void Entry_onLayerMoveRequest(object sender, LayerEditEventArgs e)
        {
            onLayerMoveRequest?.Invoke(this, e);
        }

        private void Entry_onUpdateLocomotionSegmentsRequest(object sender, UpdateLocomotionSegmentsEventArgs e)
        {
            onUpdateLocomotionSegmentsRequest?.Invoke(this, e);
        }

        private void Entry_onSegmentAddRequest(object sender, LayerSegmentAddRequestEventArgs e)
        {
            onSegmentAddRequest?.Invoke(this, e);
        }

        private void Entry_onSegmentFillRequest(object sender, LayerSegmentAddRequestEventArgs e)
        {
            onSegmentFillRequest?.Invoke(this, e);
        }

        private void Entry_onSegmentSplitRequest(object sender, LayerSegmentAddRequestEventArgs e)
        {
            onSegmentSplitRequest?.Invoke(this, e);
        }

        private void Entry_onSegmentRemoveRequest(object sender, LayerSegmentEditRequestEventArgs e)
        {
            onSegmentRemoveRequest?.Invoke(this, e);
        }

        private void Entry_onSegmentMoveRequest(object sender, LayerSegmentEditRequestEventArgs e)
        {
            onSegmentMoveRequest?.Invoke(this, e);
        }

        private void EntryOnSegmentMovingRequest(object sender, LayerSegmentEditRequestEventArgs e)
        {
            onSegmentMovingRequest?.Invoke(this, e);
        }

        /// <summary>
        /// Only filterArgs.State reaches the entries; no other field of filterArgs is used here.
        /// </summary>
        public void UpdateLocomotionState(LocomotionFilterArgs filterArgs)
        {
            foreach (LACSLayerEntry entry in entries)
                entry.UpdateLocomotionState(filterArgs.State);
        }

        public void RefreshLocomotionData()
        {
            foreach (LACSLayerEntry entry in entries)
                entry.UpdateLocomotionFilterData();
        }

        public void UpdateUserScale(float userScaleValue)
        {
            foreach (LACSLayerEntry entry in entries)
                entry.UpdateUserScale(userScaleValue);
        }

        /// <summary>
        /// Only entries whose value equals layer are updated; if none match, the call does nothing.
        /// </summary>
        public void UpdateLocomotionSegments(UILayer layer, LACSTimeline.LACSTimelineMVP.LocomotionSegmentsUpdatedEventArgs eventArgs)
        {
            foreach (LACSLayerEntry entry in entries)
                if (entry.value == layer)
                    entry.UpdateLocomotionSegments(eventArgs);
        }
    }
}
