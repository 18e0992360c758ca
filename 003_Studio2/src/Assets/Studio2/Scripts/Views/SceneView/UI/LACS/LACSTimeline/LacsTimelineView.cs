/*
 * Draws a time-to-pixel timeline for one selected clip and its layers, and routes the user's edits
 * on it to a presenter. The visible window comes from the clip's play range and layer extents,
 * widened to whole seconds. That window and the pixels-per-second scale are shared by every child
 * manager in UpdateVisuals. Awake creates the presenter and subscribes to child managers, mouse
 * shortcuts and keyboard shortcuts, and OnDestroy removes those subscriptions. SetData supplies
 * the clip, layers and range; UpdateTime then moves the playhead, and child events become
 * presenter requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entities.Abstractions.Generics;
using Entities.Abstractions.Helper;
using Entities.Helper;
using Entities.Persistence.Notifications;
using EntityTypes;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Managers.ShortcutsManager.DataStructures;
using Studio2.Scripts.Models;
using Assets.Studio2.Scripts.Models.Sources;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Presenters;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Views;
using Assets.Studio2.Scripts.UI;
using Assets.Studio2.Scripts.UI.Dropdowns.GenericDropdown;
using Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LocomotionFilter;
using Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LACSTimelineMVP;
using StudioRuntimes;
using UnityEngine;
using UnityEngine.EventSystems;
using Unity.Mathematics;
using Vector2 = UnityEngine.Vector2;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline
{
    /// <summary>
    /// Implements ITimelineView so the presenter created in Awake can push data back through
    /// SetData, UpdateTime and the locomotion methods. The pointer handlers track hover so that
    /// mouse-wheel shortcuts only act while the cursor is over the timeline.
    /// </summary>
    public class LacsTimelineView : SerializedPropertyBase, ITimelineView, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Zoom change per wheel step. Each step is normalized, so a step of any size moves the
        /// zoom level by exactly this amount.
        /// </summary>
        private const float MOUSE_SCROLL_ZOOM_FACTOR = 0.05f;
        private const float DEFAULT_END_TIME = 1.1f; //default takes are 0 duration. we need a default end time an animation

        public ITimelinePresenter Presenter { get; set; }

        /// <summary>
        /// Null until SetData runs. The start and end calculations treat null as an empty clip
        /// rather than failing.
        /// </summary>
        private UIClipMotion _selectedClip;

        /// These values refer to the timeline (pps, how much time between verticalLines,)
        private float _pixelsPerSecond = 200f;
        /// <summary>
        /// The instance is never replaced, because Awake hands it to both the layers manager and
        /// the layer-name manager as their data source. SetData and ClearLayers only unlink and
        /// relink its contents.
        /// </summary>
        public readonly LinkedEventList<UILayer> TakeLayers = new();

        /// <summary>
        /// Recomputed on every read from the selected clip, so each view-derived property below
        /// follows the current clip without explicit invalidation.
        /// </summary>
        private float _takeStartTime => CalculateClipStartTime();
        private float _takeEndTime => CalculateClipEndTime();
        
        /// <summary>
        /// Flooring the start and ceiling the end snaps the window to whole seconds. Example: a
        /// play range of 0.3–2.4 with layers spanning 0.1–3.2 gives start min(0.3, 0.1) = 0.1 → 0
        /// and end max(2.4, 3.2) = 3.2 → 4, so the duration is 4.
        /// </summary>
        private float _viewStartTime => Mathf.Floor(_takeStartTime);
        private float _viewEndTime => Mathf.Ceil(_takeEndTime);
        private float _viewDuration => _viewEndTime - _viewStartTime;
        /// Where time zero is relative to the left edge of the screen (generally negative)
        private float _viewTimeZeroOffset => -_viewStartTime;

        /// <summary>
        /// Pixel x of time zero inside the content. Example: a view start of -1.5 floors to -2, the
        /// zero offset becomes 2, and at 200 pixels per second this is 400.
        /// </summary>
        private float _viewTimeZeroPositionOffset => _viewTimeZeroOffset * _pixelsPerSecond;
        /// <summary>
        /// Content width in pixels. With the 0–4 second window above at 200 pixels per second this
        /// is 800.
        /// </summary>
        private float _viewWidth => (_viewEndTime - _viewStartTime) * _pixelsPerSecond;

        [SerializeField] private TimelinePlayheadManager headerPlayheadManager;

        [SerializeField] private TimelineBackgroundManager headerBackgroundManager;

        /// <summary>
        /// Holds the in-progress visible range. It is replaced by SetData with the animation range
        /// and by every drag update from the visible area manager. It reaches the presenter only
        /// when the range is committed.
        /// </summary>
        private TimeRangeLong _visibleAreaRange = new TimeRangeLong();

        private PanelDragResizeHandler _panelDragResizeHandler;


        [SerializeField]
        private LACSLayersTimelineManager lacsLayersTimelineManager;
        
        [SerializeField]
        private VisibleAreaManager visibleAreaManager;
        
        [SerializeField]
        private LACSLayerNameManager lacsLayerNameManager;

        [SerializeField]
        private LocomotionFootGizmosDrawerController footGizmosDrawerController;
        
        [SerializeField]
        private GenericDropdownField _clipSelectionDropdown;

        [SerializeField]
        private ScrollBarZoomHandlesController scrollZoomController;

        /// <summary>
        /// Last time pushed by the presenter through UpdateTime. The commit handler clamps it and
        /// the playhead-to-range shortcuts read it.
        /// </summary>
        private TimeLong _currentTime;
        
        /// 0 when timeLine - xOffset = time value at left edge of screen, then it's straightforward timeline ratio to time
        /// normalized time +
        public float NormalizedTimeWithStartOffset { get; private set; }

        private readonly List<ShortcutSubscriptionToken> _shortcutSubscriptionTokens = new();
        private EventVariable<float> _scaleFactor => StudioUIManager.GetScaleFactorEventVariable();
        public bool ActiveClipIsMultiClip { get; private set; }
        /// <summary>
        /// A null selected clip yields false here, since the null-conditional comparison is not
        /// equal to false.
        /// </summary>
        public bool ClipTargetIsInvalid => _selectedClip?.HasTargetActor == false;
        public bool CanZoomIn => scrollZoomController.CanZoomIn();
        public bool CanZoomOut => scrollZoomController.CanZoomOut();

        public string SelectedClipPlayerName { get; private set; }
        public string SelectedClipName => _selectedClip?.GetDisplayName();
        /// <summary>
        /// Formatted to one decimal place, e.g. 2.46 seconds shows as "2.5".
        /// </summary>
        public string TimelineSliderSecondsValue => _currentTime.GetSeconds().ToString("0.0");

        public float ZoomLevelPercentage => scrollZoomController.ZoomLevelPercentage;
        public float ZoomLevelMinValue => scrollZoomController.MinZoomLevelPercentage;
        public float ZoomLevelMaxValue => scrollZoomController.MaxZoomLevelPercentage;
        
        private IStudioScene _activeScene;
        /// <summary>
        /// Set by the pointer enter/exit handlers. Both mouse-wheel shortcuts return early while it
        /// is false.
        /// </summary>
        private bool _isBeingHovered;
        
        private Serilog.ILogger _logger;

        /// <summary>
        /// Supplied by SetData. The dropdown builds its options from this list and resolves the
        /// chosen option back against it.
        /// </summary>
        private List<UIClipMotion> _clipGroupAvailableClips;


        /// <summary>
        /// The presenter is created before any subscription, so every handler wired below can
        /// forward to it.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<LacsTimelineView>();
            
            Presenter = new LACSTimelineMVP.LacsTimelinePresenter(this);
            lacsLayersTimelineManager.onUpdateVisualsRequested += LacsLayersTimelineManager_onUpdateVisualsRequested;
            lacsLayersTimelineManager.onFootGizmosRequested += LacsLayersTimelineManager_onFootGizmosRequested;
            lacsLayersTimelineManager.onSegmentMovingRequest += LayersTimelineManagerOnSegmentMovingRequest;
            lacsLayersTimelineManager.onSegmentMoveRequest += LayersTimelineManager_onSegmentMoveRequest;
            lacsLayersTimelineManager.onSegmentRemoveRequest += LayersTimelineManager_onSegmentRemoveRequest;
            lacsLayersTimelineManager.onSegmentAddRequest += LayersTimelineManager_onSegmentAddRequest;
            lacsLayersTimelineManager.onSegmentFillRequest += LayersTimelineManager_onSegmentFillRequest;
            lacsLayersTimelineManager.onSegmentSplitRequest += LayersTimelineManager_onSegmentSplitRequest;
            lacsLayersTimelineManager.onUpdateLocomotionSegmentsRequest += LayersTimelineManager_onUpdateLocomotionSegmentsRequest;
            lacsLayersTimelineManager.onLayerMoveRequest += LayersTimelineManager_onLayerMoveRequest;
            lacsLayersTimelineManager.onLayerTrimRequest += LayersTimelineManager_onLayerTrimRequest;
            lacsLayersTimelineManager.onEntryCreated += LacsLayersTimelineManager_onEntryCreated;
            // Both managers receive the same TakeLayers instance, which is why SetData relinks its
            // contents instead of assigning a new list.
            lacsLayersTimelineManager.SetDataSource(TakeLayers);
            
            headerPlayheadManager.onPauseRequest += OnPauseRequest;
            headerPlayheadManager.onPlayHeadChanged += OnPlayHeadChanged;
            
            lacsLayerNameManager.onLocomotionResetRequested += LacsLayerNameManager_onLocomotionResetRequested;
            lacsLayerNameManager.onLocomotionUpgradeRequested += LacsLayerNameManager_onLocomotionUpgradeRequested;
            lacsLayerNameManager.SetDataSource(TakeLayers);
            
            visibleAreaManager.onCommitRange += VisibleAreaManager_onCommitRange;
            visibleAreaManager.onRangeChanged += VisibleAreaManager_onRangeChanged;
            
            scrollZoomController.onContentWidthChanged += SetContentMaxWidth;
            _scaleFactor.onValueChanged += ScaleFactor_onValueChanged;


            _clipSelectionDropdown.onDropdownOpenRequest += ClipSelectionDropdown_onDropdownOpenRequest;
            _clipSelectionDropdown.onDropdownOptionSelected += ClipSelectionDropdown_onDropdownOptionSelected;

            // Each token is kept so OnDestroy can hand the full list back to the shortcuts manager
            // in one call.
            _shortcutSubscriptionTokens.Add(
                StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("timeline-zoom-in", OnZoomIn));
            _shortcutSubscriptionTokens.Add(
                StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("timeline-zoom-out", OnZoomOut));
            _shortcutSubscriptionTokens.Add(
                StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("timeline-set-playrange-start-to-playhead-time", SetVisibleAreaStartToCurrentTime));
            _shortcutSubscriptionTokens.Add(
                StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("timeline-set-playrange-end-to-playhead-time", SetVisibleAreaEndToCurrentTime));
            _shortcutSubscriptionTokens.Add(
                StudioRuntimeUnity.shortcutsManager.SubscribeToMouseShortcut("timeline-zoom-scroll", OnMouseZoomScroll));
            _shortcutSubscriptionTokens.Add(
                StudioRuntimeUnity.shortcutsManager.SubscribeToMouseShortcut("timeline-frame-scroll", OnMouseFrameScroll));
             _shortcutSubscriptionTokens.Add(
                 StudioRuntimeUnity.shortcutsManager.SubscribeToMouseShortcut("timeline-move-scroll", OnMouseMoveScroll));
        }
        /// <summary>
        /// Runs after Awake, so the child managers are already wired when the first refresh and
        /// redraw happen.
        /// </summary>
        private void Start()
        {
            // The resize handler is optional. If no parent has one, panel drags simply do not
            // trigger a redraw.
            _panelDragResizeHandler = GetComponentInParent<PanelDragResizeHandler>();
            if (_panelDragResizeHandler != null)
            {
                _panelDragResizeHandler.onDragEnd += OnPanelDragEndHandler;
            }

            // Refreshes through the scrollbar before UpdateVisuals, the same order the layers
            // manager's update-visuals handler uses.
            scrollZoomController.RefreshTimelineThroughScrollbar();
            UpdateVisuals();
            UpdateUIScale(StudioRuntimeUnity.playerPrefs.studioSettingsOptions.userScale.Value);
        }
        /// <summary>
        /// Mirrors every subscription made in Awake and Start, so that the destroyed view receives
        /// no further events from its child managers, the scale variable or the shortcuts.
        /// </summary>
        private void OnDestroy()
        {
            if (_panelDragResizeHandler != null)
                _panelDragResizeHandler.onDragEnd -= OnPanelDragEndHandler;

            lacsLayersTimelineManager.onUpdateVisualsRequested -= LacsLayersTimelineManager_onUpdateVisualsRequested;
            lacsLayersTimelineManager.onFootGizmosRequested -= LacsLayersTimelineManager_onFootGizmosRequested;
            lacsLayersTimelineManager.onSegmentMovingRequest -= LayersTimelineManagerOnSegmentMovingRequest;
            lacsLayersTimelineManager.onSegmentMoveRequest -= LayersTimelineManager_onSegmentMoveRequest;
            lacsLayersTimelineManager.onSegmentRemoveRequest -= LayersTimelineManager_onSegmentRemoveRequest;
            lacsLayersTimelineManager.onSegmentAddRequest -= LayersTimelineManager_onSegmentAddRequest;
            lacsLayersTimelineManager.onSegmentFillRequest -= LayersTimelineManager_onSegmentFillRequest;
            lacsLayersTimelineManager.onSegmentSplitRequest -= LayersTimelineManager_onSegmentSplitRequest;
            lacsLayersTimelineManager.onUpdateLocomotionSegmentsRequest -= LayersTimelineManager_onUpdateLocomotionSegmentsRequest;
            lacsLayersTimelineManager.onLayerMoveRequest -= LayersTimelineManager_onLayerMoveRequest;
            lacsLayersTimelineManager.onLayerTrimRequest -= LayersTimelineManager_onLayerTrimRequest;
            lacsLayersTimelineManager.onEntryCreated -= LacsLayersTimelineManager_onEntryCreated;

            headerPlayheadManager.onPauseRequest -= OnPauseRequest;
            headerPlayheadManager.onPlayHeadChanged -= OnPlayHeadChanged;
            
            lacsLayerNameManager.onLocomotionResetRequested -= LacsLayerNameManager_onLocomotionResetRequested;
            lacsLayerNameManager.onLocomotionUpgradeRequested -= LacsLayerNameManager_onLocomotionUpgradeRequested;

            visibleAreaManager.onCommitRange -= VisibleAreaManager_onCommitRange;
            visibleAreaManager.onRangeChanged -= VisibleAreaManager_onRangeChanged;
            
            scrollZoomController.onContentWidthChanged -= SetContentMaxWidth;
            _scaleFactor.onValueChanged -= ScaleFactor_onValueChanged;
            
            _clipSelectionDropdown.onDropdownOpenRequest -= ClipSelectionDropdown_onDropdownOpenRequest ;
            _clipSelectionDropdown.onDropdownOptionSelected -= ClipSelectionDropdown_onDropdownOptionSelected;

            StudioRuntimeUnity.shortcutsManager.UnsubscribeFrom(_shortcutSubscriptionTokens);
            _shortcutSubscriptionTokens.Clear();
        }
        /// ------------------ EVENT HANDLING ---------------------

        public void OnPointerEnter(PointerEventData eventData)
        {
            _isBeingHovered = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _isBeingHovered = false;
        }
        private void ScaleFactor_onValueChanged(object sender, float e)
        {
            UpdateUIScale(e);
        }

        private void OnPanelDragEndHandler(object sender, float e)
        {
            UpdateVisuals();
        }
        
        private void OnPauseRequest(object sender, EventArgs e)
        {
            Presenter.PauseRequest();
        }
        /// <summary>
        /// Converts the playhead's 0–1 position back to seconds and asks the presenter to seek.
        /// UpdateTime does the reverse mapping.
        /// </summary>
        private void OnPlayHeadChanged(object sender, float normalizedTime)
        {
            // Linear map over the snapped window. Example: a view of 0–4 seconds with
            // normalizedTime 0.25 gives 4 × 0.25 + 0 = 1 second.
            var sec = (_viewEndTime - _viewStartTime) * normalizedTime + _viewStartTime;
            TimeLong newTime = new TimeLong(sec);
            Presenter.TimeSelectRequest(newTime);
            RaiseOnValueChanged();
        }
        private void LacsLayersTimelineManager_onUpdateVisualsRequested(object sender, EventArgs e)
        {
            scrollZoomController.RefreshTimelineThroughScrollbar();
            UpdateVisuals();
        }
        private void LacsLayersTimelineManager_onFootGizmosRequested(object sender, UILayer e)
        {
            footGizmosDrawerController.AddGizmoDrawerForLayer(e.guid, Presenter.GetLocomotionGizmoDrawer(e));
        }
        private void LayersTimelineManager_onLayerTrimRequest(object sender, LayerEditEventArgs e)
        {
            Presenter.LayerTrimRequest(e);
        }
        private void LacsLayersTimelineManager_onEntryCreated(object sender, float numberOfEntries)
        {
            // The argument is the number of entries created so far. The redraw waits until it
            // equals the layer count, so it happens once, after the last entry, instead of once
            // per entry.
            if (TakeLayers.Count == numberOfEntries)
                UpdateVisuals();
        }
        private void LayersTimelineManager_onLayerMoveRequest(object sender, LayerEditEventArgs e)
        {
            Presenter.LayerMoveRequest(e);
        }
        private void LayersTimelineManager_onUpdateLocomotionSegmentsRequest(object sender, UpdateLocomotionSegmentsEventArgs e)
        { 
            Presenter.UpdateLocomotionSegmentsRequest(e);
        }
        private void LayersTimelineManager_onSegmentAddRequest(object sender, LayerSegmentAddRequestEventArgs e)
        {
            Presenter.RequestAddSegment(e);
        }

        private void LayersTimelineManager_onSegmentFillRequest(object sender, LayerSegmentAddRequestEventArgs e)
        {
            Presenter.RequestFillSegment(e);
        }

        private void LayersTimelineManager_onSegmentSplitRequest(object sender, LayerSegmentAddRequestEventArgs e)
        {
            Presenter.RequestSplitSegment(e);
        }
        private void LayersTimelineManager_onSegmentRemoveRequest(object sender, LayerSegmentEditRequestEventArgs e)
        {
            Presenter.RequestSegmentRemove(e);
        }
        private void LayersTimelineManager_onSegmentMoveRequest(object sender, LayerSegmentEditRequestEventArgs e)
        {
            Presenter.RequestSegmentMove(e);
        }

        private void LayersTimelineManagerOnSegmentMovingRequest(object sender, LayerSegmentEditRequestEventArgs e)
        {
            Presenter.RequestSegmentMoving(e);
        }
        private void LacsLayerNameManager_onLocomotionResetRequested(object sender, UILayer e)
        {
            Presenter.ResetLocomotionRequest(e);
        }
        private void LacsLayerNameManager_onLocomotionUpgradeRequested(object sender, UILayer e)
        {
            Presenter.UpgradeLocomotionRequest(e);
        }
        /// <summary>
        /// Only stores the dragged range and redraws. The presenter is not told until the range is
        /// committed.
        /// </summary>
        private void VisibleAreaManager_onRangeChanged(object sender, TimeRangeLong e)
        {
            _visibleAreaRange = e;
            
            UpdateVisuals();
        }
        /// <summary>
        /// Sends the stored range together with a current time that lies inside it, so the
        /// presenter never receives a playhead outside the committed range.
        /// </summary>
        private void VisibleAreaManager_onCommitRange(object sender, EventArgs e)
        {
            TimeRangeLong newRange = new TimeRangeLong(_visibleAreaRange.start, _visibleAreaRange.end);
            
            // Example: a current time of 5 seconds with a committed range of 1–3 clamps to 3. A
            // time of 2 stays at 2.
            var clampedTime = Math.Clamp(_currentTime.GetSeconds(), newRange.start.GetSeconds(), newRange.end.GetSeconds());
            TimeLong time = new TimeLong(clampedTime);
            
            Presenter.VisibleRangeChangeRequest(new VisibleRangeChangeRequestEventArgs(newRange, time));
            RaiseOnValueChanged();
        }

        private void OnZoomIn()
        {
            scrollZoomController.ZoomIn();
        }

        private void OnZoomOut()
        {
            scrollZoomController.ZoomOut();
        }

        private void SetVisibleAreaStartToCurrentTime()
        {
            visibleAreaManager.SetVisibleRangeStart(_currentTime, true);
        }

        private void SetVisibleAreaEndToCurrentTime()
        {
            visibleAreaManager.SetVisibleRangeEnd(_currentTime, true);
        }

        /// <summary>
        /// Ignored while disabled, while the pointer is outside the timeline, or while the UI
        /// context manager blocks actions.
        /// </summary>
        private void OnMouseZoomScroll(Vector2 mouseMovement, Vector2 mouseScroll)
        {
            if (!isActiveAndEnabled)
                return;

            if (!_isBeingHovered)
                return;
            // All four flags are passed as false. What they select is decided inside
            // BlockActionInStates.
            if (StudioUIManager.uiContextManager.BlockActionInStates(false, false, false, false))
                return;
            
            //scroll forward - subtract value | scroll back - add value
            scrollZoomController.SetZoomLevelFromDelta( (-mouseScroll.normalized.y * MOUSE_SCROLL_ZOOM_FACTOR));
        }
        /// <summary>
        /// Same gating as the zoom scroll, but each wheel step moves the playhead by one frame
        /// through the presenter.
        /// </summary>
        private void OnMouseFrameScroll(Vector2 mouseMovement, Vector2 mouseScroll)
        {
            if (!isActiveAndEnabled)
                return;

            if (!_isBeingHovered)
                return;
            if (StudioUIManager.uiContextManager.BlockActionInStates(false, false, false, false))
                return;

            // The normalized y is exactly ±1 only for a purely vertical scroll. A scroll with any
            // horizontal part matches neither branch and does nothing.
            if (mouseScroll.normalized.y == 1f)
                Presenter.GoToNextFrameRequest();
            else if (mouseScroll.normalized.y == -1f)
                Presenter.GoToPreviousFrameRequest();
        }

        private void OnMouseMoveScroll(Vector2 mouseMovement, Vector2 mouseScroll)
        {
        }
        
        /// <summary>
        /// The stored time and the normalized playhead position are updated together, so the header
        /// and NormalizedTimeWithStartOffset stay in step.
        /// </summary>
        public void UpdateTime(TimeLong currentTime)
        {
            headerPlayheadManager.UpdateTime(currentTime);
            _currentTime = currentTime;
            // Inverse of OnPlayHeadChanged. Example: 1 second in a 0–4 view maps to 0.25. Times
            // outside the view give values below 0 or above 1, because remap does not clamp.
            NormalizedTimeWithStartOffset = math.remap(_viewStartTime, _viewEndTime, 0, 1, currentTime.GetSeconds());
            headerPlayheadManager.SetNormalizedTime(NormalizedTimeWithStartOffset);
            RaiseOnValueChanged();
        }
        
        public void RaiseUIUpdate()
        {
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Only the layer-name manager is given the scene. The tracking manager argument is not
        /// used here.
        /// </summary>
        public void UpdateActiveScene(IStudioScene studioScene, IStudioMixPanelTrackingManager mixPanelTrackingManager)
        {
            _activeScene = studioScene;
            
            lacsLayerNameManager.UpdateActiveScene(_activeScene);
        }
        public void ClearLayers()
        {
            TakeLayers.UnLinkAndClear();
        }
        /// <summary>
        /// Replaces everything that describes the selected clip at once. The view-derived times
        /// change with _selectedClip, so scrollZoomController.Init runs after the new clip and
        /// range are in place.
        /// </summary>
        public void SetData(string clipPlayerName, UIClipMotion selectedSubClip, EventList<UILayer> layers, TimeRangeLong animationRange, List<UIClipMotion> availableClips, bool isMultiClip)
        {
            _selectedClip = selectedSubClip;
            // Unlinking first detaches the previous source list before the new layers are linked
            // in.
            TakeLayers.UnLinkAndClear();
            TakeLayers.LinkTo(layers);
            _visibleAreaRange = animationRange;
            _clipGroupAvailableClips = availableClips;
            SelectedClipPlayerName = clipPlayerName;
            ActiveClipIsMultiClip = isMultiClip;
            scrollZoomController.Init();
            RaiseOnValueChanged();
        }

        
        /// <summary>
        /// Both managers get the new locomotion state before the redraw, so the redraw reflects the
        /// new state.
        /// </summary>
        public void UpdateLocomotionState(LocomotionFilterArgs eventArgs)
        {
            lacsLayerNameManager.UpdateLocomotionState(eventArgs.State);
            lacsLayersTimelineManager.UpdateLocomotionState(eventArgs);
            UpdateVisuals();
        }

        public void UpdateLocomotionSegments(UILayer layer, LocomotionSegmentsUpdatedEventArgs eventArgs)
        {
            lacsLayersTimelineManager.UpdateLocomotionSegments(layer, eventArgs);
        }
        public void ClearFootGizmos()
        {
            footGizmosDrawerController.ClearGizmos();
            RaiseOnValueChanged();
        }
        
        /// <summary>
        /// Rebuilds the option list every time the dropdown opens. Each option carries the clip's
        /// Guid as its string id, and the current clip's display name is passed as the preselected
        /// entry.
        /// </summary>
        private void ClipSelectionDropdown_onDropdownOpenRequest(object sender, EventArgs e)
        {
            EventList<GenericDropdownOption> dropdownOptions = new EventList<GenericDropdownOption>();
            for (int i = 0; i < _clipGroupAvailableClips.Count; i++)
            {
                UIClipMotion clip = _clipGroupAvailableClips[i];
                dropdownOptions.Add(new GenericDropdownOption(clip.GetDisplayName(), clip.Guid.ToString()));
            }
                
            _clipSelectionDropdown.InitializeDropdown(dropdownOptions, SelectedClipName);
        }
        
        /// <summary>
        /// Resolves the chosen option back to a clip by parsing its Guid string. A clip without a
        /// target actor only produces a warning notification, with no presenter request and no UI
        /// change event.
        /// </summary>
        private void ClipSelectionDropdown_onDropdownOptionSelected(object sender, GenericDropdownOption selectedOption)
        {
            // An id that matches no available clip throws here rather than selecting nothing.
            var toSelect = _clipGroupAvailableClips.Find(x => x.Guid == new Guid(selectedOption.ObjectId)) ??
                           throw new NullReferenceException("Could not find clip with guid " + selectedOption.ObjectId +
                                                            " in available clips");
            if (!toSelect.HasTargetActor)
            {
                NotificationSystem.Log("Clip is missing a target actor. Set a new target by right-clicking the clip in the scene outliner.", NotificationType.Warning);
                return;
            }
            Presenter.SelectedClipChangeRequest(toSelect.Guid);
        
            RaiseOnValueChanged();
        }

        

        public void RefreshLocomotionData()
        {
            lacsLayersTimelineManager.RefreshLocomotionData();
        }  
        
        #region Visual Updating
        
        /// <summary>
        /// Pushes the same snapped window, pixel scale and zero offset to every child manager. The
        /// layers rect height sets the height of both the visible-area overlay and the playhead
        /// line.
        /// </summary>
        public void UpdateVisuals()
        {
                //Set New Position for visible area manager
                visibleAreaManager.UpdateVisuals(
                    _visibleAreaRange, 
                    _viewTimeZeroPositionOffset,
                    _viewWidth,
                    lacsLayersTimelineManager.layersRectTransform.rect.height,
                    _pixelsPerSecond);

            // The background draws from the floored start time, so its markers line up with whole
            // seconds.
            headerBackgroundManager.UpdateVisuals(_viewStartTime, _pixelsPerSecond, _viewWidth);
            
            headerPlayheadManager.UpdateVisuals(
                _viewWidth,
                lacsLayersTimelineManager.layersRectTransform.rect.height,
                _currentTime);
            
            lacsLayersTimelineManager.UpdateVisuals(_viewStartTime, _pixelsPerSecond, _viewTimeZeroPositionOffset);
            
            UpdateUIScale(_scaleFactor.Value);
            
            RaiseOnValueChanged();
        }
        
        /// <summary>
        /// Sends the scale to the two managers that size content from it. It is called from Start
        /// with the stored user setting, from scale-factor changes, and at the end of every
        /// UpdateVisuals.
        /// </summary>
        private void UpdateUIScale(float e)
        {
            visibleAreaManager.SetUserScale(e);
            lacsLayersTimelineManager.UpdateUserScale(e);
        }
        #endregion
                
        /// Cap the number of seconds to fill the max timeline width with pix per sec
        private void SetPixelsPerSecond(float pps)
        {
            _pixelsPerSecond = pps;
            UpdateVisuals();

        }
        /// <summary>
        /// Turns the scroll-zoom content width into a pixel scale for the current window. Example:
        /// a width of 1000 over a 4-second view gives 250 pixels per second.
        /// </summary>
        public void SetContentMaxWidth(object sender, float maxWidth)
        {
            SetPixelsPerSecond(maxWidth/_viewDuration);
        }

        /// <summary>
        /// Takes the earlier of the play-range start and the earliest layer time, so layer content
        /// before the play range stays visible. With no clip selected the result is 0.
        /// </summary>
        private float CalculateClipStartTime()
        {
            var startTime = _selectedClip != null ? _selectedClip.PlayRange.start.GetSeconds() : 0;
            var layersStartTime = _selectedClip != null ? _selectedClip.LayersMinTime.GetSeconds() : 0;
            
            return Mathf.Min(startTime, layersStartTime);
        }
        /// <summary>
        /// Takes the later of the play-range end and the last layer time. When there is no clip, or
        /// the layer maximum is approximately 0, DEFAULT_END_TIME is used instead. Example: a clip
        /// whose play range ends at 0 and whose layers end at 0 gives 1.1, which the view end ceils
        /// to 2 seconds.
        /// </summary>
        private float CalculateClipEndTime()
        {
            var endTime = _selectedClip != null ? _selectedClip.PlayRange.end.GetSeconds() : 0; ;
            var lastFrameOfAnimation = _selectedClip != null ? 
                Mathf.Approximately(_selectedClip.LayersMaxTime.GetSeconds(), 0f) 
                    ? DEFAULT_END_TIME : _selectedClip.LayersMaxTime.GetSeconds() : DEFAULT_END_TIME;
            return Mathf.Max(endTime, lastFrameOfAnimation);
        }
    }
    
    /// <summary>
    /// Carries a committed visible range together with the playhead time already clamped into that
    /// range.
    /// </summary>
    public class VisibleRangeChangeRequestEventArgs : EventArgs
    {
        public TimeRangeLong VisibleRange { get; }
        public TimeLong UpdatedCurrentTime { get; }
        public VisibleRangeChangeRequestEventArgs(TimeRangeLong visibleRange, TimeLong updatedCurrentTime)
        {
            VisibleRange = visibleRange;
            UpdatedCurrentTime = updatedCurrentTime;
        }
    }
    
 /// <summary>
 /// Describes a resize in which RangeValues.x is the left edge and RangeValues.y is the right edge.
 /// </summary>
 public class OnResizeEventArgs: EventArgs
 {
     public ResizeHandlerSide HandleSide { get; }
     public Vector2 RangeValues { get; }
     
     public OnResizeEventArgs(ResizeHandlerSide handleSide, Vector2 rangeValues)
     {
         HandleSide = handleSide;
         RangeValues = rangeValues;
     }

     /// <summary>
     /// Returns the edge the handle moves: x for Left and y for Right. Middle and any other side
     /// throw.
     /// </summary>
     public float GetHandleValue()
     {
         switch (HandleSide)
         {
             case ResizeHandlerSide.Left:
                 return RangeValues.x;
             case ResizeHandlerSide.Right:
                 return RangeValues.y;
             case ResizeHandlerSide.Middle:
             {
                 throw new NotImplementedException();
             }
             default: 
                 throw new NotImplementedException(HandleSide.ToString());
         }
     }
 }

 /// <summary>
 /// Same range layout as OnResizeEventArgs. The only difference is how a middle-handle drag is
 /// read.
 /// </summary>
 public class SegmentMovingEventArgs: EventArgs
 {
     public ResizeHandlerSide HandleSide { get; }
     public Vector2 RangeValues { get; }
     public SegmentMovingEventArgs(ResizeHandlerSide handleSide, Vector2 rangeValues)
     {
         HandleSide = handleSide;
         RangeValues = rangeValues;
     }
     public float GetHandleValue()
     {
         switch (HandleSide)
         {
             case ResizeHandlerSide.Left:
             // A middle drag moves the whole segment, so its position is reported by its left
             // edge, x.
             case ResizeHandlerSide.Middle:
                 return RangeValues.x;
             case ResizeHandlerSide.Right:
                 return RangeValues.y;
             default: 
                 throw new NotImplementedException(HandleSide.ToString());
         }
     }
 }
}
