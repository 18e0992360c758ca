/*
 * Presenter contract for the timeline view. Clip selection, pausing, frame stepping, time
 * selection and visible-range changes arrive as requests. Layers are moved or trimmed, and
 * locomotion is reset or upgraded per layer. Locomotion segments are filled, split, added, moved
 * or removed through event-argument objects.
 */
using Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline;
using Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LocomotionFilter;
using EntityTypes;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Views;
using System;
using Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LACSTimelineMVP;

namespace Studio2.Scripts.StudioContractsLayer.Interfaces.Presenters {
    public interface ITimelinePresenter : IPresenter<ITimelinePresenter, ITimelineView> {
        void SelectedClipChangeRequest(Guid clipGuid);

        void PauseRequest();

        void GoToNextFrameRequest();

        void GoToPreviousFrameRequest();

        void TimeSelectRequest(TimeLong e);

        void ResetLocomotionRequest(UILayer layer);

        void UpgradeLocomotionRequest(UILayer layer);

        void VisibleRangeChangeRequest(VisibleRangeChangeRequestEventArgs eventArgs);

        void LayerMoveRequest(LayerEditEventArgs eventArgs);

        void LayerTrimRequest(LayerEditEventArgs eventArgs);

        void UpdateLocomotionSegmentsRequest(UpdateLocomotionSegmentsEventArgs eventArgs);

        void RequestFillSegment(LayerSegmentAddRequestEventArgs eventArgs);
        void RequestSplitSegment(LayerSegmentAddRequestEventArgs eventArgs);
        void RequestAddSegment(LayerSegmentAddRequestEventArgs eventArgs);
        /// <summary>
        /// Move and Moving take the same LayerSegmentEditRequestEventArgs, so the same data shape
        /// serves a drag in progress and its end.
        /// </summary>
        void RequestSegmentMove(LayerSegmentEditRequestEventArgs eventArgs);
        void RequestSegmentMoving(LayerSegmentEditRequestEventArgs eventArgs);
        void RequestSegmentRemove(LayerSegmentEditRequestEventArgs eventArgs);

        /// <summary>
        /// This is the only member that returns a value: the locomotion gizmo drawer for the given
        /// layer.
        /// </summary>
        LayerLocomotionFootGizmosDrawer GetLocomotionGizmoDrawer(UILayer uiLayer);

        void CalculateUpdatedLayerRanges();
    }
}
