/*
 * Connects a timeline view to the loaded studio scene. View requests cover clip selection, play
 * range changes, frame stepping, layer moves and trims, foot-lock segment edits, and locomotion
 * reset or upgrade; the presenter turns them into scene, animator or post-process calls, and scene
 * and animator events flow back as view updates. Scene load and unload wire and unwire the world,
 * ScenePresenter and messenger subscriptions, and each motion change rebuilds the layer list.
 * `_layersMap` links every displayed UILayer to its BaseLayer, and the per-layer foot arrays only
 * fill in once GenerateLocomotionSegments has run for that layer, so segment edits depend on that
 * call coming first.
 */
using Entities;
using Entities.Abstractions.Generics;
using Entities.Animation;
using Entities.Animation.AnimatablePaths;
using Entities.Animation.AnimXCurves;
using Entities.Animation.ClipPlayer;
using Entities.Animation.Constraints;
using Entities.Animation.Layers;
using Entities.Animator;
using Entities.Components;
using Entities.Components.Locomotion;
using Entities.Components.LiveInput;
using Entities.Helper;
using Entities.Persistence;
using Entities.Persistence.Notifications;
using EntityTypes;
using Serilog;
using Studio2.Scripts;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Presenters;
using Studio2.Scripts.StudioContractsLayer.Interfaces.Views;
using Studio2.Scripts.UI.ColorManagement;
using Studio2.Scripts.Utilities;
using Studio2.Scripts.Views.Messages;
using StudioRuntimes;
using StudioRuntimes.Managers;
using System;
using System.Collections.Generic;
using DeviceLibrary.Helpers;
using static Entities.Animation.ActorClip;
using static Entities.Animation.Constraints.FootKinematicConstraint;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LACSTimelineMVP
{
    /// <summary>
    /// Fields marked StudioInject are filled by DependencySolver.Solve in the constructor, so
    /// nothing may use them before that call returns.
    /// </summary>
    public class LacsTimelinePresenter : ITimelinePresenter
    {
        /// <summary>
        /// Its load and unload events are the only place where the presenter attaches to or
        /// detaches from a scene.
        /// </summary>
        [StudioInject(StudioInjectionKey.IStudioSceneManager)]
        private readonly ISceneManager _sceneManager;

        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;

        /// <summary>
        /// Playback, stepping and seeking all go through Value, so most of those calls assume a
        /// controller is already set; SetAnimationTime alone tolerates a null Value.
        /// </summary>
        [StudioInject(StudioInjectionKey.WorldAnimatorController)]
        public EventVariable<WorldAnimatorController> worldAnimationControllerEventVariable;

        public ITimelineView View { get; }

        /// <summary>
        /// Null from an unload until the next load; every scene command sent through it assumes a
        /// scene is loaded.
        /// </summary>
        private IStudioScene _activeScene;

        /// <summary>
        /// Set by active clip change events and cleared by ClearActiveClip when an event carries no
        /// clip player.
        /// </summary>
        private IClipPlayer _activeClipPlayer;

        private UIClip _activeUIClip;

        /// <summary>
        /// The motion whose onChangeRequested this presenter listens to; SetActiveMotion moves that
        /// subscription whenever the motion changes.
        /// </summary>
        private AnimationClip _activeMotion;

        /// <summary>
        /// Rebuilt by GetUILayers and holds only layers that ShowLayer accepts; every layer request
        /// looks up its UILayer here, and an unmapped one throws KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<UILayer, BaseLayer> _layersMap = new Dictionary<UILayer, BaseLayer>();
        /// <summary>
        /// Two slots per layer, indexed by (int)Foot, holding the curves GenerateLocomotionSegments
        /// produced for each foot.
        /// </summary>
        private readonly Dictionary<BaseLayer, FloatCurve[]> _footCurves;
        /// <summary>
        /// Same shape as _footCurves; entries stay null until GenerateLocomotionSegments fills
        /// them, which is why TryGenerateBoolCurveSegments checks each level.
        /// </summary>
        private readonly Dictionary<BaseLayer, BooleanCurveSegmentManager[]> _segmentManagers;

        private readonly ILogger _logger;

        public LacsTimelinePresenter(ITimelineView view)
        {
            // Must run first, because the event subscriptions a few lines below dereference
            // injected fields.
            DependencySolver.Solve(this);
            _logger = global::Entities.Abstractions.Helper.Logger.GetLogger<LacsTimelinePresenter>();

            View = view;

            // Watching the holder rather than one controller lets the presenter attach to each new
            // controller's time updates.
            worldAnimationControllerEventVariable.onValueChanged += WorldAnimator_onValueChanged;
            _sceneManager.onSceneLoaded += SceneManager_onSceneLoaded;
            _sceneManager.onSceneUnloaded += SceneManager_onSceneUnloaded;

            _footCurves = new Dictionary<BaseLayer, FloatCurve[]>();
            _segmentManagers = new Dictionary<BaseLayer, BooleanCurveSegmentManager[]>();
        }

        public void SelectedClipChangeRequest(Guid clipGuid)
        {
            // Find yields null when no clip has this guid, and that null is passed on to
            // ScenePresenter unchanged; this needs an active clip player.
            AnimationClip animationClip = _activeClipPlayer.GetClips().Find((x) => { return x.guid == clipGuid; });
            ScenePresenter.instance.SetActiveMotion(animationClip);
        }

        public void VisibleRangeChangeRequest(VisibleRangeChangeRequestEventArgs eventArgs)
        {
            // The play range goes to the active clip player, then the playhead jumps to the time
            // the view computed for the new range.
            _activeScene.PlayRangeChangeCommand(_activeClipPlayer, eventArgs.VisibleRange);
            worldAnimationControllerEventVariable.Value.GoTo(eventArgs.UpdatedCurrentTime);
        }

        public void ResetLocomotionRequest(UILayer layer)
        {
            if (layer == null)
            {
                throw new ArgumentNullException(nameof(layer));
            }

            // The indexer throws KeyNotFoundException when the layer is not currently mapped, so
            // nothing is reverted or tracked in that case.
            _activeScene.RevertLocomotionFootLocks(_layersMap[layer]);

            _mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.LOCOMOTION_RESET);

            NotificationSystem.Log("Locomotion foot lock keys reverted to original values");

            // After the foot lock keys change, every post-process layer restarts and the view
            // rereads locomotion data, so both reflect the new keys.
            _activeScene.postProcessController.RestartAllLayers();
            View.RefreshLocomotionData();
        }

        public void UpgradeLocomotionRequest(UILayer layer)
        {
            if (layer == null)
            {
                throw new ArgumentNullException(nameof(layer));
            }

            // Same sequence as the reset: scene command, tracking, notification, post-process
            // restart, then view refresh.
            _activeScene.UpgradeLocomotionFootLocks(_layersMap[layer]);

            _mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.LOCOMOTION_UPGRADE);

            NotificationSystem.Log("Locomotion foot lock upgraded");

            _activeScene.postProcessController.RestartAllLayers();
            View.RefreshLocomotionData();
        }

        public void PauseRequest()
        {
            worldAnimationControllerEventVariable.Value.Pause();
        }

        public void TimeSelectRequest(TimeLong e)
        {
            SetAnimationTime(e);
        }

        public void GoToNextFrameRequest()
        {
            // Pausing before the step keeps playback from moving the playhead off the stepped
            // frame.
            worldAnimationControllerEventVariable.Value.Pause();
            worldAnimationControllerEventVariable.Value.GoToNextFrame();
        }

        public void GoToPreviousFrameRequest()
        {
            worldAnimationControllerEventVariable.Value.Pause();
            worldAnimationControllerEventVariable.Value.GoToPreviousFrame();
        }

        /// <summary>
        /// Registered only while a scene is loaded. It requests post-processing over the active
        /// motion's whole play range and sends true, the flag PostProcessChangeRequest sends for
        /// changes that start at time zero.
        /// </summary>
        private void FinalizePostProcess(FinalizePostProcessCommand command)
        {
            TimeRangeLong updatedTimeSpan = _activeMotion.GetPlayRange();
            _activeScene.postProcessController.ChangeRequest(_activeMotion, updatedTimeSpan);
            Messenger.Send(new PostProcessRequestMessage(true));
        }

        private void SceneManager_onSceneLoaded(object sender, IStudioScene studioScene)
        {
            _activeScene = studioScene;

            // A new scene is stored and subscribed to without detaching any earlier one, so each
            // load is expected to follow an unload.
            _activeScene.world.onEntityRemoved += SceneWorld_onEntityRemoved;

            ScenePresenter.instance.onActiveClipChanged += ScenePresenter_onActiveClipChanged;
            ScenePresenter.instance.onActiveMotionChanged += ScenePresenter_onActiveMotionChanged;
            View.UpdateActiveScene(_activeScene, _mixPanelTrackingManager);

            // Registration lasts for the scene's lifetime and is undone in
            // SceneManager_onSceneUnloaded.
            Messenger.Register<FinalizePostProcessCommand>(this, FinalizePostProcess);
        }

        private void SceneManager_onSceneUnloaded(object sender, string e)
        {
            if (_activeScene != null)
            {
                _activeScene.world.onEntityRemoved -= SceneWorld_onEntityRemoved;
                _activeScene = null;
            }

            // These unsubscriptions run even when no scene was loaded; removing a handler that was
            // never added is a no-op in C#.
            ScenePresenter.instance.onActiveClipChanged -= ScenePresenter_onActiveClipChanged;
            ScenePresenter.instance.onActiveMotionChanged -= ScenePresenter_onActiveMotionChanged;
            // `_activeScene` is null at this point, so the view is told that no scene is active.
            View.UpdateActiveScene(_activeScene, _mixPanelTrackingManager);

            Messenger.Unregister<FinalizePostProcessCommand>(this);
        }

        private void ScenePresenter_onActiveClipChanged(object sender, ActiveClipChangedEventArgs args)
        {
            // A null clip player means nothing is selected, so the clip, motion and view layers
            // are all cleared.
            if (args.ActiveClipPlayer == null)
            {
                ClearActiveClip();
                return;
            }

            // Both must be set before SetActiveMotion, which checks the motion against
            // _activeClipPlayer and builds the view from _activeUIClip.
            _activeClipPlayer = args.ActiveClipPlayer;
            _activeUIClip = args.ActiveUIClip;

            // When the new clip keeps the same motion, SetActiveMotion returns early and the layer
            // list is not rebuilt; only time and visuals refresh.
            SetActiveMotion(args.ActiveMotion, args.ActiveUIClipMotion);
            View.UpdateTime(worldAnimationControllerEventVariable.Value.currentTime);
            View.UpdateVisuals();
        }

        private void ScenePresenter_onActiveMotionChanged(object sender, ActiveMotionChangedEventArgs args)
        {
            // SetActiveMotion ignores a null or unchanged motion, so repeated events cost nothing.
            SetActiveMotion(args.ActiveMotion, args.ActiveUIClipMotion);
        }

        private void SceneWorld_onEntityRemoved(object sender, Entity e)
        {
            // Any entity removal in the scene world triggers a view refresh, whatever the entity
            // was.
            View.RaiseUIUpdate();
        }

        private void WorldAnimator_onValueChanged(object sender, WorldAnimatorController e)
        {
            if (e != null)
            {
                // Removing before adding leaves exactly one subscription when the same controller
                // is assigned again.
                e.onTimeUpdated -= WorldAnimatorController_onTimeUpdated;
                e.onTimeUpdated += WorldAnimatorController_onTimeUpdated;
            }
        }

        private void WorldAnimatorController_onTimeUpdated(object sender, TimeUpdateEventArgs e)
        {
            // Time events are marshalled to the main thread, and the null checks run only when the
            // action executes, because the view or controller may be gone by then.
            AsyncThread.RunOnMainThread(() =>
            {
                if (View != null && worldAnimationControllerEventVariable != null && worldAnimationControllerEventVariable.Value != null)
                {
                    View.UpdateTime(worldAnimationControllerEventVariable.Value.currentTime);
                }
            });
        }

        private void ClipLocomotionFilter_onValueChanged(object sender, LocomotionFilterArgs e)
        {
            View.UpdateLocomotionState(e);
        }

        private void SetActiveMotion(AnimationClip newActiveMotion, UIClipMotion newActiveUIClipMotion)
        {
            // A null or unchanged motion returns before any view work, so views are not cleared
            // and rebuilt needlessly.
            if (newActiveMotion == _activeMotion || newActiveMotion == null)
            {
                return;
            }

            // Guards the invariant that the active motion belongs to the active clip player; it
            // also requires _activeClipPlayer to be non-null here.
            if (!_activeClipPlayer.GetClips().Contains(newActiveMotion))
            {
                throw new InvalidOperationException("Active Clip Player doesn't contain the new selected motion");
            }

            // Gizmos from the old motion are cleared before the subscription moves and the layers
            // are rebuilt for the new one.
            View.ClearFootGizmos();

            if (_activeMotion != null)
            {
                _activeMotion.onChangeRequested -= ActiveClip_onChangeRequested;
            }

            _activeMotion = newActiveMotion;
            _activeMotion.onChangeRequested += ActiveClip_onChangeRequested;

            // Locomotion state is derived before the layer rebuild, so the view has the filter
            // state when the new layers arrive.
            UpdateActiveClipLocomotionState();
            SyncActiveClipPlayerToUI(_activeUIClip, newActiveUIClipMotion);
            View.UpdateVisuals();
        }

        /// <summary>
        /// Any change request on the motion rederives the locomotion filter state; the changed
        /// range itself is ignored.
        /// </summary>
        private void ActiveClip_onChangeRequested(object sender, TimeRangeLong e)
        {
            UpdateActiveClipLocomotionState();
        }

        private void ClearActiveClip()
        {
            View.ClearFootGizmos();
            _activeClipPlayer = null;
            _activeUIClip = null;
            _activeMotion = null;
            // With a null UI clip, the sync only clears the view's layers.
            SyncActiveClipPlayerToUI(null, null);
        }

        private void SyncActiveClipPlayerToUI(UIClip uiClip, UIClipMotion newActiveUIClipMotion)
        {
            // Layers are cleared every time, so a null UI clip leaves the view empty.
            View.ClearLayers();

            if (uiClip != null)
            {
                bool isLoop = _activeClipPlayer.clipType == ClipType.Loop;

                // The clip motions are copied into a new list, so later changes to the UI clip's
                // collection do not reach the view's list.
                View.SetData(GetSelectedClipName(_activeClipPlayer), newActiveUIClipMotion, GetUILayers(), _activeClipPlayer.GetPlayRange(), new List<UIClipMotion>(uiClip.ClipMotions), isLoop);
            }
        }

        private EventList<UILayer> GetUILayers()
        {
            // Old layers are unsubscribed before the map is cleared, so dropped layers stop
            // triggering range recalculation.
            foreach (BaseLayer layer in _layersMap.Values)
            {
                layer.onChangeRequested -= Layer_onChangeRequested;
            }

            _layersMap.Clear();

            // Per-foot arrays are recreated for every layer of the motion, including hidden ones,
            // and start empty, so segment data from earlier motions is discarded.
            CreateLayerDictionaries(_activeMotion.GetLayers());

            foreach (var layer in _activeMotion.GetLayers())
            {
                if (ShowLayer(layer))
                {
                    _layersMap.Add(GenerateUILayer(layer), layer);

                    layer.onChangeRequested += Layer_onChangeRequested;
                }
            }

            // The returned list is built from the map's keys, so the view holds the same UILayer
            // instances later used for lookups.
            return new EventList<UILayer>(_layersMap.Keys);
        }

        private void Layer_onChangeRequested(object sender, TimeRangeLong e)
        {
            // One layer's change recalculates ranges for all mapped layers, since a move or trim
            // can affect how the others are shown.
            CalculateUpdatedLayerRanges();
            View.UpdateTime(worldAnimationControllerEventVariable.Value.currentTime);
            View.UpdateVisuals();
        }

        private UILayer GenerateUILayer(BaseLayer layer)
        {
            // The layer's first live input component, if any, supplies the device display name and
            // subtitle; otherwise the name falls back to FriendlyName and the subtitle is empty.
            layer.TryGetFirstLayerLiveInputComponent(out BaseLiveInputComponent liveInputComponent);

            UILayer uiLayer = new UILayer(
                liveInputComponent?.GetInputDeviceTypeDisplayName() ?? layer.FriendlyName,
                liveInputComponent?.GetDisplayName(true) ?? String.Empty,
                layer.guid,
                GetLayerColor(layer),
                layer.range,
                layer.IsLocomotionAvailable(), layer.IsLocomotionConstraintAvailable(out _), layer.IsLocomotionActive());

            // Overwrites the range passed to the constructor with trimmed and untrimmed bounds
            // from the layer's action.
            UpdateLayerRanges(layer, uiLayer);

            return uiLayer;
        }

        private void CreateLayerDictionaries(EventList<BaseLayer> layers)
        {
            _segmentManagers.Clear();
            _footCurves.Clear();

            foreach (BaseLayer layer in layers)
            {
                // Dictionary.Add throws on a duplicate layer. Both arrays have two slots, matching
                // the Left and Right Foot values used as indices.
                _segmentManagers.Add(layer, new BooleanCurveSegmentManager[2]);
                _footCurves.Add(layer, new FloatCurve[2]);
            }
        }

        private string GetSelectedClipName(IClipPlayer clipPlayer)
        {
            if (clipPlayer == null)
            {
                return "No clip selected";
            }

            // Loop clips use their name alone. Otherwise the first valid clip's main target is
            // checked: a player named "Take" with an invalid target becomes "Take (missing
            // actor)", and a null name gives " (missing actor)".
            return clipPlayer.clipType == ClipType.Loop ?
                clipPlayer.name ?? "" :
                clipPlayer.GetFirstValidClip().mainTarget.IsValid ?
                    clipPlayer.name ?? "" :
                    clipPlayer.name + " (missing actor)";
        }

        private bool ShowLayer(BaseLayer layer)
        {
            LayerRole layerRole = ActorClip.GetLayerRole(layer);

            // A layer is shown when its role has at least one of these four flags; roles with none
            // of them are left out of the timeline.
            return layerRole.HasFlag(LayerRole.Suit) ||
                layerRole.HasFlag(LayerRole.GloveL) ||
                layerRole.HasFlag(LayerRole.GloveR) ||
                layerRole.HasFlag(LayerRole.FaceCapture);
        }

        private StudioColorTags GetLayerColor(BaseLayer layer)
        {
            LayerRole layerRole = ActorClip.GetLayerRole(layer);

            // The first matching flag wins in this order, so a role with both Suit and GloveL gets
            // the Suit colour.
            if (layerRole.HasFlag(LayerRole.Suit)) return StudioColorTags.Suit;
            if (layerRole.HasFlag(LayerRole.GloveL)) return StudioColorTags.GloveL;
            if (layerRole.HasFlag(LayerRole.GloveR)) return StudioColorTags.GloveR;
            if (layerRole.HasFlag(LayerRole.FaceCapture)) return StudioColorTags.FaceCapture;

            // Unreachable for layers that ShowLayer accepted, since any of its four flags returns
            // earlier.
            return StudioColorTags.ColorNotFound;
        }

        private void UpdateActiveClipLocomotionState()
        {
            LocomotionFilterArgs locomotionFilterState = new LocomotionFilterArgs();

            // Actor clips prefer the newest constraint type: locomotion, then legacy, then foot
            // kinematic; with none, the default empty state is used.
            if (_activeMotion is ActorClip actorClip)
            {
                if (actorClip.TryGetLocomotionConstraint(out LocomotionConstraint locomotionConstraint))
                {
                    locomotionFilterState = new LocomotionFilterArgs(locomotionConstraint);
                }
                else if (actorClip.TryGetLocomotionLegacyConstraint(out LocomotionLegacyConstraint locomotionLegacyConstraint))
                {
                    locomotionFilterState = new LocomotionFilterArgs(locomotionLegacyConstraint);
                }
                else if (actorClip.TryGetFootKinematicConstraint(out FootKinematicConstraint footKinematicConstraint))
                {
                    locomotionFilterState = new LocomotionFilterArgs(footKinematicConstraint);
                }
            }
            else if (_activeMotion is CharacterClip characterClip)
            {
                LocomotionLegacyConstraint locomotionLegacyConstraint = null;
                FootKinematicConstraint footKinematicConstraint = null;

                // Stops at the first layer that has a legacy or foot kinematic constraint,
                // checking legacy first within each layer; both variables are overwritten on each
                // pass, so the break keeps the found one.
                foreach (BaseLayer layer in characterClip.GetLayers())
                {
                    locomotionLegacyConstraint = (LocomotionLegacyConstraint)layer.action.GetFirstConstraintByType(typeof(LocomotionLegacyConstraint));
                    if (locomotionLegacyConstraint != null) break;

                    footKinematicConstraint = (FootKinematicConstraint)layer.action.GetFirstConstraintByType(typeof(FootKinematicConstraint));
                    if (footKinematicConstraint != null) break;
                }

                if (locomotionLegacyConstraint != null)
                {
                    locomotionFilterState = new LocomotionFilterArgs(locomotionLegacyConstraint);
                }
                else if (footKinematicConstraint != null)
                {
                    locomotionFilterState = new LocomotionFilterArgs(footKinematicConstraint);
                }
                else
                {
                    locomotionFilterState = new LocomotionFilterArgs();
                }
            }

            if (locomotionFilterState == null)
            {
                return;
            }

            // The result goes both to the shared UI config value and directly to the view.
            StudioUIManager.config.ClipLocomotionFilter.Value = locomotionFilterState;
            View.UpdateLocomotionState(locomotionFilterState);
        }

        private void SetAnimationTime(TimeLong time)
        {
            // With no controller set, the time selection is ignored rather than throwing.
            worldAnimationControllerEventVariable.Value?.GoTo(time);
        }

        public void LayerMoveRequest(LayerEditEventArgs e)
        {
            CallRangeChangeCommand(e);
        }

        public void LayerTrimRequest(LayerEditEventArgs e)
        {
            CallLayerTrimCommand(e);
        }

        public void UpdateLocomotionSegmentsRequest(UpdateLocomotionSegmentsEventArgs e)
        {
            GenerateLocomotionSegments(e);
        }

        public bool IsLocomotionActive(BaseLayer layer)
        {
            return layer.IsLocomotionActive();
        }

        /// <summary>
        /// Needs GenerateLocomotionSegments to have run for this layer, since otherwise the manager
        /// slot is null.
        /// </summary>
        public void RequestSplitSegment(LayerSegmentAddRequestEventArgs eventArgs)
        {
            BaseLayer layer = _layersMap[eventArgs.Layer];
            BooleanCurveSegmentManager segmentManager = _segmentManagers[layer][(int)eventArgs.Foot];

            // A refused split leaves the curve, post-processing and view untouched.
            if (!segmentManager.SplitSegment(out List<EditCurveOperation> operations, eventArgs.RequestedTime))
            {
                return;
            }

            _activeScene.EditBoolCurve(layer.action, segmentManager.GetCurve(), operations);
            // The post-process change is a zero-length range placed TimeLong(10, 100d) before the
            // requested time.
            TimeLong timeOffset = eventArgs.RequestedTime - new TimeLong(10, 100d);

            PostProcessChangeRequest(layer, new TimeRangeLong(timeOffset, timeOffset));

            // Segments are regenerated from the edited manager, so the view reflects the curve
            // after the operations were applied.
            View.UpdateLocomotionSegments(eventArgs.Layer, new LocomotionSegmentsUpdatedEventArgs(_segmentManagers[layer][(int)eventArgs.Foot].GenerateSegments(), eventArgs.Foot));

            _mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.FOOTLOCK_SEGMENT_CREATED);
        }

        public void RequestFillSegment(LayerSegmentAddRequestEventArgs eventArgs)
        {
            BaseLayer baseLayer = _layersMap[eventArgs.Layer];
            BooleanCurveSegmentManager segmentManager = _segmentManagers[baseLayer][(int)eventArgs.Foot];

            // Same flow as a split: a refused fill changes nothing, and a successful one edits the
            // curve, post-processes and refreshes the lane.
            if (!segmentManager.FillSegment(out List<EditCurveOperation> operations, eventArgs.RequestedTime))
            {
                return;
            }

            _activeScene.EditBoolCurve(baseLayer.action, segmentManager.GetCurve(), operations);
            TimeLong timeOffset = eventArgs.RequestedTime - new TimeLong(10, 100d);

            PostProcessChangeRequest(baseLayer, new TimeRangeLong(timeOffset, timeOffset));

            View.UpdateLocomotionSegments(eventArgs.Layer, new LocomotionSegmentsUpdatedEventArgs(_segmentManagers[baseLayer][(int)eventArgs.Foot].GenerateSegments(), eventArgs.Foot));

            _mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.FOOTLOCK_SEGMENT_CREATED);
        }

        public void RequestAddSegment(LayerSegmentAddRequestEventArgs eventArgs)
        {
            BaseLayer layer = _layersMap[eventArgs.Layer];

            // Unlike split and fill, the add result is not checked, so the curve edit,
            // post-process request and tracking always run.
            _segmentManagers[layer][(int)eventArgs.Foot].AddSegment(out List<EditCurveOperation> operations, eventArgs.RequestedTime);
            _activeScene.EditBoolCurve(layer.action, _segmentManagers[layer][(int)eventArgs.Foot].GetCurve(), operations);

            TimeLong timeOffset = eventArgs.RequestedTime - new TimeLong(10, 100d);

            PostProcessChangeRequest(layer, new TimeRangeLong(timeOffset, timeOffset));

            View.UpdateLocomotionSegments(eventArgs.Layer, new LocomotionSegmentsUpdatedEventArgs(_segmentManagers[layer][(int)eventArgs.Foot].GenerateSegments(), eventArgs.Foot));

            _mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.FOOTLOCK_SEGMENT_CREATED);
        }

        public void RequestSegmentMove(LayerSegmentEditRequestEventArgs eventArgs)
        {
            BaseLayer layer = _layersMap[eventArgs.Layer];

            // The manager computes the curve operations; they reach the scene only through
            // EditBoolCurve further down.
            _segmentManagers[layer][(int)eventArgs.Foot].MoveSegment(out List<EditCurveOperation> operations, eventArgs.Segment, new TimeLong(eventArgs.Offset), eventArgs.Side);

            TimeLong time;

            if (eventArgs.Side == ResizeHandlerSide.Start)
            {
                // Min of time+offset and time−offset is time−|offset|; with a start at 100 and an
                // offset of 20 or −20, the post-process starts at 80.
                time = TimeLong.Min(eventArgs.Segment.startKey.time + eventArgs.Offset, eventArgs.Segment.startKey.time - eventArgs.Offset);
                _mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.FOOTLOCK_SEGMENT_RESIZED);
            }
            else if (eventArgs.Side == ResizeHandlerSide.End)
            {
                // Same arithmetic on the end key: an end at 300 with offset ±15 gives 285.
                time = TimeLong.Min(eventArgs.Segment.endKey.time + eventArgs.Offset, eventArgs.Segment.endKey.time - eventArgs.Offset);
                _mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.FOOTLOCK_SEGMENT_RESIZED);
            }
            else
            {
                // Any side other than Start or End moves the whole segment, so the start key gives
                // the time and the event is tracked as a move.
                time = TimeLong.Min(eventArgs.Segment.startKey.time + eventArgs.Offset, eventArgs.Segment.startKey.time - eventArgs.Offset);
                _mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.FOOTLOCK_SEGMENT_MOVED);
            }

            _activeScene.EditBoolCurve(layer.action, _segmentManagers[layer][(int)eventArgs.Foot].GetCurve(), operations);
            PostProcessChangeRequest(layer, new TimeRangeLong(time, time));

            View.UpdateLocomotionSegments(eventArgs.Layer, new LocomotionSegmentsUpdatedEventArgs(_segmentManagers[layer][(int)eventArgs.Foot].GenerateSegments(), eventArgs.Foot));
        }

        public void RequestSegmentMoving(LayerSegmentEditRequestEventArgs eventArgs)
        {
            // Called during a drag: only the playhead follows the dragged edge, and no curve is
            // edited or post-processed.
            TimeLong time;

            if (eventArgs.Side == ResizeHandlerSide.Start)
            {
                time = eventArgs.Segment.startKey.time + eventArgs.Offset;
            }
            else if (eventArgs.Side == ResizeHandlerSide.End)
            {
                // The End handle follows the end key; Start and whole-segment drags follow the
                // start key.
                time = eventArgs.Segment.endKey.time + eventArgs.Offset;
            }
            else
            {
                time = eventArgs.Segment.startKey.time + eventArgs.Offset;
            }

            worldAnimationControllerEventVariable.Value.GoTo(time);
        }

        public void RequestSegmentRemove(LayerSegmentEditRequestEventArgs eventArgs)
        {
            BaseLayer layer = _layersMap[eventArgs.Layer];
            List<EditCurveOperation> operations = _segmentManagers[layer][(int)eventArgs.Foot].RemoveSegment(eventArgs.Segment);

            _activeScene.EditBoolCurve(layer.action, _segmentManagers[layer][(int)eventArgs.Foot].GetCurve(), operations);
            // Post-processing is requested from the removed segment's start, so a segment starting
            // at zero also sets the message flag.
            PostProcessChangeRequest(layer, new TimeRangeLong(eventArgs.Segment.startKey.time, eventArgs.Segment.startKey.time));

            View.UpdateLocomotionSegments(eventArgs.Layer, new LocomotionSegmentsUpdatedEventArgs(_segmentManagers[layer][(int)eventArgs.Foot].GenerateSegments(), eventArgs.Foot));

            _mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.FOOTLOCK_SEGMENT_DELETED);
        }

        public void CalculateUpdatedLayerRanges()
        {
            foreach (KeyValuePair<UILayer, BaseLayer> item in _layersMap)
            {
                UpdateLayerRanges(item.Value, item.Key);
            }
        }

        /// <summary>
        /// Layers without an action, and layers that are not BaseTimeActionLayer, end up with all
        /// four times at zero.
        /// </summary>
        private void UpdateLayerRanges(BaseLayer layer, UILayer uiLayer)
        {
            TimeLong clipTimeStart = TimeLong.zero;
            TimeLong clipTimeEnd = TimeLong.zero;
            TimeLong untrimmedClipTimeStart = TimeLong.zero;
            TimeLong untrimmedClipTimeEnd = TimeLong.zero;

            if (layer.action != null)
            {
                if (layer is BaseTimeActionLayer baseTimeActionLayer)
                {
                    baseTimeActionLayer.GetRangeStartEnd(ref clipTimeStart, ref clipTimeEnd);
                    baseTimeActionLayer.GetUntrimmedRangeStartEnd(ref untrimmedClipTimeStart, ref untrimmedClipTimeEnd);
                }
            }

            // The untrimmed bounds go into clipTimeStart and clipTimeEnd, while range holds the
            // trimmed bounds.
            uiLayer.clipTimeStart = untrimmedClipTimeStart;
            uiLayer.clipTimeEnd = untrimmedClipTimeEnd;
            uiLayer.range = new TimeRangeLong(clipTimeStart, clipTimeEnd);
        }

        private void GenerateLocomotionSegments(UpdateLocomotionSegmentsEventArgs eventArgs)
        {
            BaseLayer layer = _layersMap[eventArgs.Layer];
            // Both results are cast to FloatCurve below, so other curve types throw
            // InvalidCastException.
            layer.GenerateLocomotionCurves(out IAnimationCurve leftCurve, out IAnimationCurve rightCurve);

            // Iterates every Foot value; any value besides Left and Right throws
            // NotImplementedException.
            foreach (Foot foot in Enum.GetValues(typeof(Foot)))
            {
                int footIndex = (int)foot;

                _footCurves[layer][footIndex] = foot switch
                {
                    Foot.Left => (FloatCurve)leftCurve,
                    Foot.Right => (FloatCurve)rightCurve,
                    _ => throw new NotImplementedException(foot.ToString()),
                };

                // Each handler captures its own foot (foreach variables are fresh per iteration)
                // and the UI layer, so curve edits update the matching lane.
                _footCurves[layer][footIndex].onChangeRequested += (object sender, TimeLong time) => Curve_onChangeRequested(foot, time, eventArgs.Layer);

                _segmentManagers[layer][footIndex] = new BooleanCurveSegmentManager(_footCurves[layer][footIndex], layer);
                // Duplicate keys are removed before segments are generated, so the first segment
                // list the view gets is built from the deduplicated curve.
                _segmentManagers[layer][footIndex].RemoveDuplicateKeys();

                if (TryGenerateBoolCurveSegments(eventArgs.Layer, foot, out List<BoolCurveSegment> generatedSegments))
                {
                    View.UpdateLocomotionSegments(eventArgs.Layer, new LocomotionSegmentsUpdatedEventArgs(generatedSegments, foot));
                }
            }
        }

        public Views.SceneView.UI.LACS.LACSTimeline.LocomotionFilter.LayerLocomotionFootGizmosDrawer GetLocomotionGizmoDrawer(UILayer uiLayer)
        {
            BaseLayer baseLayer = _layersMap[uiLayer];

            // Returns null when the layer's main target has no NewtonComponent, meaning no gizmos
            // are drawn.
            if (!baseLayer.TryGetMainTargetEntityComponent(out NewtonComponent character))
            {
                return null;
            }

            BipedGaitContainerComponent footGaitAnalyzer = character.locomotionComponent.footGaitAnalyzerComponent;

            // Legacy and foot kinematic constraints are checked before the newer locomotion
            // constraint, so a layer that has both gets the legacy drawer.
            if (baseLayer.IsLocomotionLegacyConstraintAvailable(out _) || baseLayer.IsFootKinematicConstraintAvailable(out _))
            {
                AnimatablePath leftFootTransformPath = null;
                AnimatablePath rightFootTransformPath = null;

                // Foot paths come from curve shortcuts labelled exactly "Left Foot" and "Right
                // Foot"; a missing shortcut leaves that path null for the drawer.
                CurveReference leftFootCurveRef = baseLayer.curveShortcuts.Find(x => x.Label == "Left Foot");

                if (leftFootCurveRef != null)
                {
                    leftFootTransformPath = baseLayer.GetAnimatableTarget(leftFootCurveRef.AnimatableKey).target.component.ResolvePath(leftFootCurveRef.CurvePath);
                }

                CurveReference rightFootCurveRef = baseLayer.curveShortcuts.Find(x => x.Label == "Right Foot");

                if (rightFootCurveRef != null)
                {
                    rightFootTransformPath = baseLayer.GetAnimatableTarget(rightFootCurveRef.AnimatableKey).target.component.ResolvePath(rightFootCurveRef.CurvePath);
                }

                return new Views.SceneView.UI.LACS.LACSTimeline.LocomotionFilter.LayerLocomotionLegacyFootGizmosDrawer(footGaitAnalyzer, leftFootTransformPath, rightFootTransformPath);
            }
            else if (baseLayer.IsLocomotionConstraintAvailable(out _))
            {
                return new Views.SceneView.UI.LACS.LACSTimeline.LocomotionFilter.LayerLocomotionFootGizmosDrawer(footGaitAnalyzer);
            }

            return null;
        }

        private void Curve_onChangeRequested(Foot foot, TimeLong e, UILayer layer)
        {
            // Returns without post-processing when the captured UILayer is no longer a key of
            // _layersMap or its manager is missing.
            if (!TryGenerateBoolCurveSegments(layer, foot, out List<BoolCurveSegment> generatedSegments))
            {
                return;
            }

            // A zero-length range at the changed time marks where post-processing must restart.
            PostProcessChangeRequest(_layersMap[layer], new TimeRangeLong(e, e));

            View.UpdateLocomotionSegments(layer, new LocomotionSegmentsUpdatedEventArgs(generatedSegments, foot));
        }

        private bool TryGenerateBoolCurveSegments(UILayer layer, Foot foot, out List<BoolCurveSegment> generatedSegments)
        {
            generatedSegments = null;
            // Fails for layers dropped by a rebuild, then for missing arrays or an empty foot
            // slot, so callers never receive a partial list.
            if (!_layersMap.TryGetValue(layer, out BaseLayer baseLayer)) return false;
            BooleanCurveSegmentManager[] manager = _segmentManagers[baseLayer];
            if (manager == null) return false;
            BooleanCurveSegmentManager selectedManager = manager[(int)foot];
            if (selectedManager == null) return false;
            generatedSegments = selectedManager.GenerateSegments();
            return true;
        }

        /// <summary>
        /// This is the only exception possible to the presenter not to send command directly to the scene, because we need to update this layer forward and backwards
        /// due to constraint lock.
        /// </summary>
        private void UpdateLocomotionCache(AnimationClip animationClip, TimeRangeLong newRange)
        {
            // Only actor clips that have this layer are widened; every other case returns without
            // a request.
            if (!(animationClip is ActorClip actorClip))
            {
                return;
            }

            TimeActionInstanceLayer locomotionLayer = actorClip.GetSmartsuitProLayer();

            if (locomotionLayer == null)
            {
                return;
            }

            // Getting real start and end, because trim will have bigger ranges.
            TimeLong locomotionLayerStart, locomotionLayerEnd;
            locomotionLayerStart = locomotionLayerEnd = TimeLong.zero;
            locomotionLayer.GetTimeTransformStartEnd(ref locomotionLayerStart, ref locomotionLayerEnd);

            // The union of the layer's own range and the edit: a layer spanning 2–8 and an edit of
            // 5–12 request 2–12.
            locomotionLayerStart = TimeLong.Min(locomotionLayerStart, newRange.start);
            locomotionLayerEnd = TimeLong.Max(locomotionLayerEnd, newRange.end);

            PostProcessChangeRequest(locomotionLayer, new TimeRangeLong(locomotionLayerStart, locomotionLayerEnd));
        }

        private void PostProcessChangeRequest(BaseLayer layer, TimeRangeLong changeTimeRange)
        {
            _activeScene.postProcessController.ChangeRequest(layer, changeTimeRange);
            // The message flag is true only when the change starts at time zero.
            Messenger.Send(new PostProcessRequestMessage(changeTimeRange.start == 0));
        }

        private void CallRangeChangeCommand(LayerEditEventArgs eventArgs)
        {
            // The locomotion range is widened from the layer's position before the move is
            // applied.
            UpdateLocomotionCache(_activeMotion, eventArgs.Range);

            _activeScene.RangeChangeCommand(_activeMotion,
                                            _layersMap[eventArgs.Layer],
                                            eventArgs.Range);

            // Tracking receives both the requested range and the UI layer's current range.
            _mixPanelTrackingManager.TrackClipLayerMoved(_activeMotion.guid, eventArgs.Range, eventArgs.Layer.range);
        }

        private void CallLayerTrimCommand(LayerEditEventArgs eventArgs)
        {
            // Only time action layers can be trimmed; other layers return before anything is
            // tracked.
            if (!(_layersMap[eventArgs.Layer] is BaseTimeActionLayer baseTimeActionLayer))
            {
                return;
            }

            AnimationClip animationClip = _activeMotion;
            if (animationClip == null)
            {
                return;
            }

            // The locomotion layer is widened before the trim, just as before a move.
            UpdateLocomotionCache(animationClip, eventArgs.Range);

            _activeScene.TrimLayerCommand(animationClip, baseTimeActionLayer, eventArgs.Range);

            _mixPanelTrackingManager.TrackClipLayerResized(animationClip.guid, eventArgs.Range, baseTimeActionLayer.range);
        }
    }
}
