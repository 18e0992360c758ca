/*
 * Connects a loaded studio scene to the scene view's outliner items, selection, camera follow,
 * clip isolation and recording gate. One handler per SceneElementType turns scene elements into
 * outliner items. This presenter mirrors the world's collections into those items through
 * AddSceneElement and RemoveSceneElement, then resolves the cross-links between them: retargeting,
 * live-input pairing, coil attachment and folder membership. Awake builds the handlers and listens
 * to the scene manager. Loading a scene creates the entries, resolves them and subscribes to scene
 * events; unloading undoes this in reverse. The shared state is the active scene, the selected
 * item, the active clip and motion, and the recording-allowed state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI.Elements;
using Assets.Studio2.Scripts.Views.Entities3DView;
using Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile;
using Assets.Studio2.Scripts.Views.SceneView.UI.CommercialFlows;
using Assets.Studio2.Scripts.Views.UserRatingView;
using DeviceLibrary;
using Entities;
using Entities.Abstractions;
using Entities.Abstractions.Generics;
using Entities.Animation;
using Entities.Animation.Actions;
using Entities.Animation.Actions.LiveActions;
using Entities.Animation.Constraints;
using Entities.Animation.ClipPlayer;
using Entities.Animator;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Components.LiveInput;
using Entities.Events.LiveInputEvents;
using Entities.Events.WorldEvents;
using Entities.Extensions;
using Entities.Helper;
using Entities.Helper.Enums;
using Entities.Persistence;
using Entities.Persistence.IWorld;
using Entities.Persistence.Notifications;
using Entities.Pipeline;
using EntitiesExporters.Export;
using EntityTypes;
using EntityTypes.Enums;
using EntityTypes.Folders;
using Jalvorix.Configuration;
using Jalvorix.Smartsuit.Studio;
using GarmeDor.models;
using GarmeDor.models.assets;
using GarmeDor.models.ValueObjects;
using Serilog;
using Serilog.Core;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Exceptions;
using Studio2.Scripts.LiveProductionMetrics;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Managers.ShortcutsManager;
using Studio2.Scripts.Managers.ShortcutsManager.DataStructures;
using Studio2.Scripts.Models.DataClasses;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Utilities;
using StudioRuntimes;
using StudioRuntimes.Exceptions;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Login;
using StudioRuntimes.Managers;
using StudioRuntimes.Presets;
using StudioRuntimes.JalvorixDevices;
using StudioRuntimes.TransformHandles;
using StudioRuntimes.Utilities;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    /// <summary>
    /// Unity component whose injected fields are filled by the InjectableMonoBehaviour base. Awake
    /// publishes the component through the static instance field, so the most recently awoken
    /// presenter is the one other code reaches.
    /// </summary>
    public class ScenePresenter : InjectableMonoBehaviour
    {
        //Handlers---------

        public static ScenePresenter instance;

        /// <summary>
        /// Filled once in InitializeScenePresenter with seven entries, one per handled element
        /// type. Reading a type that was never registered throws KeyNotFoundException.
        /// GetSceneElementHandler turns only SceneElementType.NONE into null.
        /// </summary>
        private readonly Dictionary<SceneElementType, ISceneElementHandler> _sceneElementHandlers = new ();

        /// <summary>
        /// Written through SelectSceneItem, except on scene unload, where it is set to null
        /// directly and no selection event is raised.
        /// </summary>
        public ISceneOutlinerItem SelectedSceneItem { get; private set; }
        /// <summary>
        /// Null means no camera follow. SetAndRequestCameraFollow stores only items that implement
        /// IHasCameraFollow.
        /// </summary>
        public IHasCameraFollow CurrentCameraFollowItem { get; private set; }
        public bool IsCameraFollowActive => CurrentCameraFollowItem != null;
        /// <summary>
        /// Recomputed by CheckAndSetIsReadyToRecord. Until that first runs, it holds the enum's
        /// default value.
        /// </summary>
        public RecordingAllowedStates RecordingAllowedState { get; private set; }

        // Shortcuts
        private readonly List<ShortcutSubscriptionToken> _shortcutsSubscriptionTokens = new ();

        // Scene Element Handlers
        public ClipHandler ClipHandler => _sceneElementHandlers[SceneElementType.CLIP] as ClipHandler;
        /// <summary>
        /// The typed accessors index the handler dictionary and cast with 'as'. They throw before
        /// InitializeScenePresenter has registered the type. They would give null only if a
        /// different handler type were stored under the key.
        /// </summary>
        public ClipFolderHandler ClipFolderHandler => _sceneElementHandlers[SceneElementType.CLIP_FOLDER] as ClipFolderHandler;
        public ActorHandler ActorHandler => _sceneElementHandlers[SceneElementType.ACTOR] as ActorHandler;
        public CharacterHandler CharacterHandler => _sceneElementHandlers[SceneElementType.CHARACTER] as CharacterHandler;
        public LiveInputHandler LiveInputHandler => _sceneElementHandlers[SceneElementType.LIVE_INPUT] as LiveInputHandler;
        public GenericEntityHandler GenericEntityHandler => _sceneElementHandlers[SceneElementType.ENTITY] as GenericEntityHandler;
        public CoilProHandler CoilProHandler => _sceneElementHandlers[SceneElementType.COIL_PRO] as CoilProHandler;
        
        // Scene Checkers
        public SceneDeviceChecker SceneDeviceChecker { get; private set; }
        /// <summary>
        /// Created in InitializeScenePresenter and disposed in OnDestroy. Its HasActiveScene flag
        /// is switched on at the end of scene load and off during unload.
        /// </summary>
        public SceneStateChecker SceneStateChecker { get; private set; }

        /// <summary>
        /// Reads false while no world animator controller is set, for example between scene unload
        /// and the next load.
        /// </summary>
        public bool IsRecording => _worldAnimationControllerEventVariable.Value?.isRecording ?? false;

        /// <summary>
        /// 300 seconds, which is five minutes.
        /// </summary>
        public const int RECORDING_WARNING_AFTER_SECONDS = 300;

        /// <summary>
        /// Fallback used when the settings key below has no value.
        /// </summary>
        private const int MAX_SCENE_CLIPS_DURATION_SECONDS = 1800; // 30 Minutes
        /// <summary>
        /// Read once, when the component is constructed, from the setting
        /// "FeatureFlags.MaxSceneClipsDurationSeconds" in seconds. UpdateTotalSceneClipsDuration
        /// compares the scene's total clip length against it. With the default it is 1800, shown as
        /// 30 minutes.
        /// </summary>
        private readonly float _maxSceneClipsDurationSeconds = SettingsManager.Current.GetValue(
            "FeatureFlags.MaxSceneClipsDurationSeconds", 
            MAX_SCENE_CLIPS_DURATION_SECONDS
        );

        /// <summary>
        /// Kept in step with each UIClip's IsSelectedForExport flag by
        /// ClipHandler_onClipSelectedForExportChanged. It is emptied when the scene unloads.
        /// </summary>
        public readonly EventList<UIClip> ClipsToExport = new ();

        /// <summary>
        /// Non-null means the view is in clip isolation mode (see _isInIsolationMode). It is set
        /// from the world's onSetActiveClip event, not by SetActiveClip directly.
        /// </summary>
        public IClipPlayer ActiveClip { get; private set; }
        /// <summary>
        /// Looks up the outliner item for the active clip through ClipHandler, so it depends on
        /// that handler still holding the clip.
        /// </summary>
        public UIClip ActiveUIClip => ActiveClip == null ? null : ClipHandler.GetSceneItem(ActiveClip);

        /// <summary>
        /// One AnimationClip inside ActiveClip. World_onSetActiveClip seeds it with the first valid
        /// clip, and SetActiveMotion can replace it.
        /// </summary>
        public AnimationClip ActiveMotion { get; private set; }
        /// <summary>
        /// The UI counterpart of ActiveMotion, resolved through ClipHandler on each read.
        /// </summary>
        public UIClipMotion ActiveUIClipMotion => ActiveMotion == null ? null : ClipHandler.GetUIClipMotion(ActiveMotion);
        
        /// <summary>
        /// Created in RequestRecord and stopped, posted or aborted in RequestStopRecord. The
        /// finally block there clears it after either outcome.
        /// </summary>
        private RecordingStatisticsMetric _recordingStatisticsMetric;
        /// <summary>
        /// Carries the custom clip name and target folder from RequestRecord to the analytics call
        /// in RequestStopRecord, and is cleared after stopping.
        /// </summary>
        private StudioRuntimes.RecordingContext _recordingContext;
        /// <summary>
        /// Remembers whether playback was running when actor profile editing began, so
        /// SetActorProfileEditState can resume it afterwards.
        /// </summary>
        private bool _prevIsPlayingState;

        /// <summary>
        /// Set on scene load and cleared on unload. Most request methods dereference it without a
        /// null check, so they assume a scene is loaded.
        /// </summary>
        private IStudioScene _activeScene;
        /// <summary>
        /// Guards the unload and subscription paths and the clip-duration calculation against
        /// running without a scene.
        /// </summary>
        private bool _hasActiveScene => _activeScene != null;
        /// <summary>
        /// Isolation mode is simply "an active clip exists".
        /// </summary>
        private bool _isInIsolationMode => ActiveClip != null;
        /// <summary>
        /// Read from player prefs on every access, so changes to the auto-pair setting apply to the
        /// next pairing call.
        /// </summary>
        private bool _autoPairConnectedDevices => StudioRuntimeUnity.playerPrefs.studioSettingsOptions.IsAutoPairConnectedDevicesEnabled.Value;
        /// <summary>
        /// Set by UpdateTotalSceneClipsDuration and given top priority in
        /// CheckAndSetIsReadyToRecord.
        /// </summary>
        private bool _hasExceededMaxSceneClipsDuration;

        // Confirmation
        private Assets.Studio2.Scripts.UI.Elements.ConfirmationDialogPanel _mConfirmationDialogPanel;
        /// <summary>
        /// Looks up the confirmation dialog on first use and caches it. While the lookup yields
        /// null, each access repeats it.
        /// </summary>
        private Assets.Studio2.Scripts.UI.Elements.ConfirmationDialogPanel _confirmationDialogPanel
        {
            get
            {
                if (_mConfirmationDialogPanel == null)
                {
                    _mConfirmationDialogPanel = FloatingPanel.Get<Assets.Studio2.Scripts.UI.Elements.ConfirmationDialogPanel>(FloatingPanelIdentity.CONFIRMATION_DIALOG_PANEL);
                }
                return _mConfirmationDialogPanel;
            }
        }

        /// <summary>
        /// Injected services. Awake reads them only after base.Awake() has run.
        /// </summary>
        [StudioInject(StudioInjectionKey.IInputPairingManager)]
        private readonly IInputPairingManager _inputPairingManager;
        [StudioInject(StudioInjectionKey.IStudioSceneManager)]
        private readonly ISceneManager _sceneManager;
        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;
        [StudioInject(StudioInjectionKey.ILoginAPI)]
        private readonly ILoginAPI _loginAPI;
        [StudioInject(StudioInjectionKey.TeamAPI)]
        private readonly ITeamAPI _teamAPI;
        /// <summary>
        /// Shared holder for the world animator controller. Scene load writes the scene's
        /// controller into it and unload writes null, so other holders of the same variable see the
        /// change.
        /// </summary>
        [StudioInject(StudioInjectionKey.WorldAnimatorController)]
        private readonly EventVariable<WorldAnimatorController> _worldAnimationControllerEventVariable;
        [StudioInject(StudioInjectionKey.IJalvorixDeviceManager)]
        private readonly IJalvorixDeviceManager _jalvorixDeviceManager;

        /// <summary>
        /// Assigned in Awake, before the handlers are created, because InitializeScenePresenter
        /// passes it to each handler.
        /// </summary>
        private ILogger _logger;
        
        /// <summary>
        /// Raised with the new scene when one loads and with null when it unloads, so listeners use
        /// the same event for both transitions.
        /// </summary>
        public event EventHandler<IStudioScene> onSceneLoaded;
        public event EventHandler<ActiveClipChangedEventArgs> onActiveClipChanged;
        public event EventHandler<ActiveMotionChangedEventArgs> onActiveMotionChanged;
        public event EventHandler<UpdateClipLengthLimitEventArgs> onUpdateClipLengthLimit;
        public event EventHandler<ItemFolderChangedEventArgs> onItemFolderChanged;
        public event EventHandler onRelationshipsNeedUpdate;
        public event EventHandler<UIInputDeviceBase> onInputDeviceStateChanged;
        public event EventHandler<RecordingAllowedStateChangedEventArgs> onRecordingAllowedStateChanged;
        public event EventHandler<UIActor> onCoilProActorStateChanged;
        public event EventHandler<ActorRetargetingChangedEventArgs> onActorRetargetingChanged;
        public event EventHandler<LiveInputPairArgs> onActorPairingChanged;
        public event EventHandler<ClipMotionTargetActorChangedEventArgs> onClipMotionTargetActorChanged;
        public event EventHandler<RequestCameraFollowArgs> onRequestCameraFollow;
        public event EventHandler<ExportOptions> onExportOptionsUpdated;
        /// <summary>
        /// Carries the new item, the previous item and the resolved entity. The entity is null for
        /// items whose handler is not entity based.
        /// </summary>
        public event EventHandler<SelectedSceneItemChangedEventArgs> onSelectedSceneItemChanged;
        public event EventHandler<ISceneOutlinerItem> onSceneOutlinerItemAdded;
        public event EventHandler<ISceneOutlinerItem> onSceneOutlinerItemRemoved;

        /// <summary>
        /// Setup order: base.Awake for injection, the static instance, the logger, post-process
        /// outlines, scene manager and export-option subscriptions, then the handler table. The
        /// last step has to follow the logger assignment because each handler receives the logger.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            instance = this;
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<ScenePresenter>();
            // Outline effects are switched on only if they are not already on. Selection
            // highlighting depends on them through EntityVisualizer.
            if (!UrpPostProcessUtility.OutlineEffectsEnabled)
            {
                UrpPostProcessUtility.EnableOutlineEffects();
            }
            _sceneManager.onSceneLoaded += SceneManager_onSceneLoaded;
            _sceneManager.onSceneUnloaded += SceneManager_onSceneUnloaded;
            StudioRuntimeUnity.playerPrefs.onExportOptionsUpdated += PlayerPrefs_onExportOptionsUpdated;
            InitializeScenePresenter();
            // Toggling the clip-duration feature flag recomputes the scene's clip limit straight
            // away.
            HideFeaturesManager.noSceneClipDurationLimitation.isVisible.onValueChanged += NoSceneClipDurationLimitation_onValueChanged;
        }

        /// <summary>
        /// Reverses the Awake subscriptions and disposes every handler and the SceneStateChecker.
        /// </summary>
        private void OnDestroy()
        {
            _sceneManager.onSceneLoaded -= SceneManager_onSceneLoaded;
            _sceneManager.onSceneUnloaded -= SceneManager_onSceneUnloaded;
            StudioRuntimeUnity.playerPrefs.onExportOptionsUpdated -= PlayerPrefs_onExportOptionsUpdated;
            foreach (var entityHandler in _sceneElementHandlers.Values)
            {
                entityHandler.Dispose();
            }
            SceneStateChecker.Dispose();
            HideFeaturesManager.noSceneClipDurationLimitation.isVisible.onValueChanged -= NoSceneClipDurationLimitation_onValueChanged;
        }

        #region SCENE LOADED / UNLOADED

        /// <summary>
        /// Builds the handlers in an order that matters. ActorHandler and ClipFolderHandler read
        /// from the dictionary, so ACTOR and CLIP_FOLDER must be stored before the ClipHandler line
        /// uses them. LIVE_INPUT needs ACTOR, and SceneStateChecker needs COIL_PRO.
        /// </summary>
        private void InitializeScenePresenter()
        {
            // Initialize scene element handlers
            _sceneElementHandlers[SceneElementType.ACTOR] = new ActorHandler(_inputPairingManager, _mixPanelTrackingManager, _logger);
            // Each handler gets the analytics manager and logger. Only some also get device or
            // cross-handler references.
            _sceneElementHandlers[SceneElementType.CHARACTER] = new CharacterHandler(_mixPanelTrackingManager, _logger);
            _sceneElementHandlers[SceneElementType.COIL_PRO] = new CoilProHandler(_mixPanelTrackingManager, _logger);
            _sceneElementHandlers[SceneElementType.ENTITY] = new GenericEntityHandler(_mixPanelTrackingManager, _logger);
            _sceneElementHandlers[SceneElementType.CLIP_FOLDER] = new ClipFolderHandler(_mixPanelTrackingManager, _logger);
            // ClipHandler receives GetExportOptions as a delegate, so it reads the current
            // player-pref export options whenever it needs them instead of a copy taken here.
            _sceneElementHandlers[SceneElementType.CLIP] = new ClipHandler(ActorHandler, ClipFolderHandler, GetExportOptions, _mixPanelTrackingManager, _logger);
            // The actor handler is passed by casting the ACTOR entry directly, which is the same
            // object the ActorHandler property would return.
            _sceneElementHandlers[SceneElementType.LIVE_INPUT] = new LiveInputHandler(_jalvorixDeviceManager, (ActorHandler)_sceneElementHandlers[SceneElementType.ACTOR], _mixPanelTrackingManager, _logger);

            // Initialize registries
            SceneDeviceChecker = new SceneDeviceChecker(_jalvorixDeviceManager, _mixPanelTrackingManager);
            // Both checkers share the device manager. The state checker also watches the coil
            // handler's items.
            SceneStateChecker = new SceneStateChecker(CoilProHandler, _jalvorixDeviceManager);
        }

        /// <summary>
        /// Scene load: store the scene and its world controller, give every handler the scene,
        /// create outliner entries, resolve the links between them, subscribe to scene events,
        /// refresh the limits and gate, then announce the load. The resolve steps have to come
        /// after all entries exist, because they look items up across handlers.
        /// </summary>
        private void SceneManager_onSceneLoaded(object sender, IStudioScene e)
        {
            _activeScene = e;
            // Publishes this scene's world controller to everything sharing the EventVariable. The
            // clock is set on it right after so playback runs on Unity time.
            _worldAnimationControllerEventVariable.Value = _activeScene.worldAnimatorController;
            _worldAnimationControllerEventVariable.Value.SetClock(UnityClock.instance);
            StudioUIManager.config.OnSceneLoaded();
            EntityVisualizer.Instance.SetActiveScene(_activeScene);

            // Set scene for all handlers
            foreach (var handler in _sceneElementHandlers.Values)
            {
                // Handlers receive the scene before any entries are created, because
                // CreateEntriesOnSceneLoad asks them to build items for this scene.
                handler.SetActiveScene(_activeScene);
            }

            // Create entries for all Scene Elements in the scene.
            CreateEntriesOnSceneLoad();

            // Resolve
            ResolveActors();
            // Characters are resolved after actors, so visibility is computed once the
            // actor-to-character retarget links exist.
            ResolveCharacters();
            // Clips are placed into their folders. This works because folders were created before
            // clips in CreateEntriesOnSceneLoad.
            ResolveClips();
            // ActiveClip is normally null here because unload clears it. This pass resets clip
            // flags, actor interactivity, coil state and selection for the fresh scene.
            UpdateActiveClipState();
            // Coil links are resolved after the live-input pairings made in ResolveActors, since
            // glove inputs and actors report their coil through those pairings.
            ResolveCoilPairedStatus();
            // Coil drawings then pick up the gloves of actors that are connected to a coil.
            ResolveCoilVisualization();

            // Subscribing after the initial entries means entries present at load arrive only
            // through CreateEntriesOnSceneLoad, with addedOnSceneLoad set to true. Later additions
            // arrive through the collection events with false.
            SubscribeToSceneEvents();

            // Refresh
            UpdateTotalSceneClipsDuration();
            // Runs after the duration update so an exceeded clip limit is already known when the
            // gate is chosen.
            CheckAndSetIsReadyToRecord();
            // Shortcut tokens are collected so SceneManager_onSceneUnloaded can release them
            // together.
            SetupKeyboardShortcuts();

            // Subscribe to entity visibility change events
            foreach (var handler in _sceneElementHandlers.Values.Where(x => x is IBaseEntityHandler).Cast<IBaseEntityHandler>())
            {
                // Only handlers that implement IBaseEntityHandler expose visibility changes. Where
                // and Cast select those handlers.
                handler.onVisibilityChanged += EntityHandler_onVisibilityChanged;
            }
            
            LiveInputHandler.onCoilProConnectedStateChanged += LiveInputHandler_onCoilProConnectedStateChanged;
            LiveInputHandler.onLiveStateChanged += LiveInputHandler_onLiveStateChanged;
            CoilProHandler.onLiveStateChanged += CoilProHandler_onLiveStateChanged;
            ClipHandler.onClipMotionChanged += ClipHandler_onClipMotionChanged;
            ClipHandler.onClipSelectedForExportChanged += ClipHandler_onClipSelectedForExportChanged;
            
            // The state checker is told last, once handlers and items reflect the new scene.
            SceneStateChecker.HasActiveScene = true;
            onSceneLoaded?.Invoke(this, e);
        }

        /// <summary>
        /// Scene unload: release shortcuts and handler events, stop camera follow, leave isolation
        /// mode, clear exports and every handler's dictionaries, drop the selection, detach from
        /// the scene, then pause and release the world controller. Listeners are then told through
        /// onSceneLoaded with null.
        /// </summary>
        private void SceneManager_onSceneUnloaded(object sender, string e)
        {
            // Releases every shortcut registered in SetupKeyboardShortcuts. The token list is then
            // emptied so the next load starts fresh.
            StudioRuntimeUnity.shortcutsManager.UnsubscribeFrom(_shortcutsSubscriptionTokens);
            _shortcutsSubscriptionTokens.Clear();

            foreach (var handler in _sceneElementHandlers.Values.Where(x => x is IBaseEntityHandler).Cast<IBaseEntityHandler>())
            {
                handler.onVisibilityChanged -= EntityHandler_onVisibilityChanged;
            }

            LiveInputHandler.onCoilProConnectedStateChanged -= LiveInputHandler_onCoilProConnectedStateChanged;
            LiveInputHandler.onLiveStateChanged -= LiveInputHandler_onLiveStateChanged;
            CoilProHandler.onLiveStateChanged -= CoilProHandler_onLiveStateChanged;
            ClipHandler.onClipMotionChanged -= ClipHandler_onClipMotionChanged;
            ClipHandler.onClipSelectedForExportChanged -= ClipHandler_onClipSelectedForExportChanged;

            RequestStopCameraFollow(); // while the scene's items are still known: the followed actor's update reaches its takes
            // Runs while handlers still hold their items, because UpdateActiveClipState iterates
            // the clips, actors and coils.
            ClearActiveClip();
            StudioUIManager.config.OnSceneUnloaded();
            EntityVisualizer.Instance.SetActiveScene(null);
            ClipsToExport.Clear();
            
            foreach (var handler in _sceneElementHandlers.Values)
            {
                // Dictionaries are cleared before the scene reference is dropped, leaving each
                // handler empty and sceneless until the next load.
                handler.ClearDictionaries();
                handler.SetActiveScene(null);
            }

            SceneStateChecker.HasActiveScene = false;
            // Transform handles are removed, then the selection is nulled directly. Unlike
            // SelectSceneItem, this raises no onSelectedSceneItemChanged and does not touch
            // outlines.
            SelectedSceneItem?.TryClearTransformHandles();
            SelectedSceneItem = null;
            
            // Scene events are unsubscribed while _activeScene still points at the scene, because
            // UnsubscribeFromSceneEvents needs the reference to remove the handlers.
            if (_hasActiveScene)
            {
                UnsubscribeFromSceneEvents();
                _activeScene = null;
            }
            
            // Force pause motion, if any.
            _worldAnimationControllerEventVariable.Value.Pause();
            // After this, IsRecording reads false and UpdateActiveClipState skips the time-update
            // subscription until the next load.
            _worldAnimationControllerEventVariable.Value = null;
            // A null argument tells onSceneLoaded listeners that no scene is active any more.
            onSceneLoaded?.Invoke(this, null);
        }

        /// <summary>
        /// Every time the scene has been loaded or unloaded, we need to create entities and remove entities based on this logic
        /// </summary>
        private void SubscribeToSceneEvents()
        {
            //world events
            _activeScene.world.onSetActiveClip += World_onSetActiveClip;
            // The world's active-clip events drive ActiveClip and ActiveMotion through
            // World_onSetActiveClip and World_onClearActiveClip.
            _activeScene.world.onClearActiveClip += World_onClearActiveClip;

            // item collections
            _activeScene.world.RootEntities.onItemAdded += RootEntities_onItemAdded;
            // Root entity, clip folder, clip player and live action collections each have add and
            // remove handlers, which keep the outliner in step with the world after load.
            _activeScene.world.RootEntities.onItemRemoved += RootEntities_onItemRemoved;
            _activeScene.ClipFolders.onItemAdded += ClipFolders_onItemAdded;
            _activeScene.ClipFolders.onItemRemoved += ClipFolders_onItemRemoved;
            _activeScene.world.animation.sceneAnimationClips.onItemAdded += SceneAnimationClips_onItemAdded;
            _activeScene.world.animation.sceneAnimationClips.onItemRemoved += SceneAnimationClips_onItemRemoved;
            // Pairing changes between live inputs and actors come through here, and
            // World_onPairStatusUpdated mirrors them onto the UI items.
            _activeScene.world.onPairStatusUpdated += World_onPairStatusUpdated;
            _activeScene.world.animation.sceneLiveActions.onItemAdded += SceneLiveActions_onItemAdded;
            _activeScene.world.animation.sceneLiveActions.onItemRemoved += SceneLiveActions_onItemRemoved;
            // Recording start and stop switch the UI's recording mode and recording visibility.
            _activeScene.world.onRecordingStarted += World_onRecordingStarted;
            _activeScene.world.onRecordingStopped += World_onRecordingStopped;
            _activeScene.world.OnLiveActorClipAddCoil += World_OnLiveActorClipAddCoil;

            //studio commands
            _activeScene.onActorRetargetUpdated += ActiveScene_onActorRetargetUpdated;
            // Scene-level change notifications refresh item metadata and folder membership.
            _activeScene.onSceneElementUpdated += ActiveScene_onSceneElementUpdated;
            _activeScene.onSceneElementFolderChangeArgs += ActiveScene_onSceneElementFolderChangeArgs;
        }

        /// <summary>
        /// Removes exactly the handlers added in SubscribeToSceneEvents. It returns early when no
        /// scene is set, so calling it twice is harmless.
        /// </summary>
        private void UnsubscribeFromSceneEvents()
        {
            if (!_hasActiveScene)
            {
                return;
            }
            //world events
            _activeScene.world.onSetActiveClip -= World_onSetActiveClip;
            _activeScene.world.onClearActiveClip -= World_onClearActiveClip;

            // item collections
            _activeScene.world.RootEntities.onItemAdded -= RootEntities_onItemAdded;
            _activeScene.world.RootEntities.onItemRemoved -= RootEntities_onItemRemoved;
            _activeScene.ClipFolders.onItemAdded -= ClipFolders_onItemAdded;
            _activeScene.ClipFolders.onItemRemoved -= ClipFolders_onItemRemoved;
            _activeScene.world.animation.sceneAnimationClips.onItemAdded -= SceneAnimationClips_onItemAdded;
            _activeScene.world.animation.sceneAnimationClips.onItemRemoved -= SceneAnimationClips_onItemRemoved;
            _activeScene.world.onPairStatusUpdated -= World_onPairStatusUpdated;
            _activeScene.world.animation.sceneLiveActions.onItemAdded -= SceneLiveActions_onItemAdded;
            _activeScene.world.animation.sceneLiveActions.onItemRemoved -= SceneLiveActions_onItemRemoved;
            _activeScene.world.onRecordingStarted -= World_onRecordingStarted;
            _activeScene.world.onRecordingStopped -= World_onRecordingStopped;
            _activeScene.world.OnLiveActorClipAddCoil -= World_OnLiveActorClipAddCoil;

            //studio commands
            _activeScene.onActorRetargetUpdated -= ActiveScene_onActorRetargetUpdated;
            _activeScene.onSceneElementUpdated -= ActiveScene_onSceneElementUpdated;
            _activeScene.onSceneElementFolderChangeArgs -= ActiveScene_onSceneElementFolderChangeArgs;
        }

        /// <summary>
        /// Registers four named shortcuts. The two go-back shortcuts leave clip isolation, delete
        /// removes the selected item, and change-visibility cycles the selected item's visibility.
        /// The returned tokens are kept for release on unload.
        /// </summary>
        private void SetupKeyboardShortcuts()
        {
            _shortcutsSubscriptionTokens.Add(StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("go-back-backspace", DeselectActiveClip));
            _shortcutsSubscriptionTokens.Add(StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("go-back-mouse", DeselectActiveClip));
            _shortcutsSubscriptionTokens.Add(StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("delete", DeleteSelectedEntry));
            _shortcutsSubscriptionTokens.Add(StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("change-visibility", CycleSelectedItemVisibilityState));
        }

        /// <summary>
        /// Builds outliner items for everything already in the scene: root entities, clip folders,
        /// clip players, then live actions. The true flag keeps new folders out of rename mode.
        /// Folders come before clips so ResolveClips can find them.
        /// </summary>
        private void CreateEntriesOnSceneLoad()
        {
            foreach (Entity entity in _activeScene.world.RootEntities)
            {
                AddSceneElement(entity, true);
            }

            foreach (StudioFolder folder in _activeScene.ClipFolders)
            {
                AddSceneElement(folder, true);
            }

            foreach (IClipPlayer clip in _activeScene.world.animation.sceneAnimationClips)
            {
                AddSceneElement(clip, true);
            }

            foreach (BaseLiveAction liveAction in _activeScene.world.animation.sceneLiveActions)
            {
                AddSceneElement(liveAction, true);
            }
        }

        /// <summary>
        /// For each actor item: link it to the character it is retargeted to, link it to each of
        /// its paired live inputs (body, face, left glove, right glove), and copy the entity's
        /// visibility state onto the item.
        /// </summary>
        private void ResolveActors()
        {
            foreach (Entity actorEntity in ActorHandler.GetAllSceneElements())
            {
                UIActor uiActor = ActorHandler.GetSceneItem(actorEntity);
                if (RetargetingHelper.IsRetargetedToCharacter(actorEntity, out Entity _, out RetargetedSkinSourceComponent retargetedSkinSource))
                {
                    // The character is found through the retarget component's target entity.
                    // CharacterHandler must already hold an item for that entity.
                    Entity characterEntity = retargetedSkinSource.target.component.entity;
                    UICharacter uiCharacter = CharacterHandler.GetSceneItem(characterEntity);
                    RetargetEntry(new RetargetingArgs(uiActor, uiCharacter, true));
                }

                // Guids of the paired live actions are gathered first, then each is paired in the
                // loop below.
                List<Guid> pairedLiveActionGuids = new ();
                NewtonComponent newtonComponent = actorEntity.GetComponent<NewtonComponent>();
                if (newtonComponent.TryGetPairedBodyCapture(out var bodyCapture, false, false))
                {
                    pairedLiveActionGuids.Add(bodyCapture.liveAction.guid);
                }
                if (newtonComponent.TryGetPairedFaceCapture(out var faceCapture, false))
                {
                    pairedLiveActionGuids.Add(faceCapture.liveAction.guid);
                }
                if (newtonComponent.TryGetPairedSmartgloveLeft(out var leftGlove, false))
                {
                    pairedLiveActionGuids.Add(leftGlove.liveAction.guid);
                }
                if (newtonComponent.TryGetPairedSmartgloveRight(out var rightGlove, false))
                {
                    pairedLiveActionGuids.Add(rightGlove.liveAction.guid);
                }

                foreach (Guid liveActionGuid in pairedLiveActionGuids)
                {
                    // PairEntries links both sides, colours the device ring LED with the actor's
                    // colour, and re-resolves the actor's coil status.
                    PairEntries(new LiveInputPairArgs(LiveInputHandler.GetSceneItem(liveActionGuid), uiActor, true));
                }

                // Visibility comes from the entity's animatable component, so the item matches the
                // saved scene state.
                uiActor.SetVisibilityState(newtonComponent.animatableComponent.entityVisibilityState);
            }
        }

        /// <summary>
        /// Character visibility is delegated to the handler in one pass.
        /// </summary>
        private void ResolveCharacters()
        {
            CharacterHandler.UpdateVisibilityStateOfAllCharacters();
        }

        /// <summary>
        /// Each clip that the scene reports as inside a folder is moved under that folder's
        /// outliner item. Clips outside folders stay at the root.
        /// </summary>
        private void ResolveClips()
        {
            foreach (IClipPlayer clip in ClipHandler.GetAllSceneElements())
            {
                UIClip uiClip = ClipHandler.GetSceneItem(clip);
                if (_activeScene.IsInFolder(clip, out FolderId folderId))
                {
                    UIClipFolder uiClipFolder = ClipFolderHandler.GetSceneItem(folderId);
                    ChangeOutlinerItemFolder(uiClip, uiClipFolder);
                }
            }
        }

        #endregion

        #region CLIP

        /// <summary>
        /// Asks the scene to make the clip active and does not assign ActiveClip itself. That
        /// happens in World_onSetActiveClip when the world raises onSetActiveClip. Opening a clip
        /// also counts towards the user-rating prompt.
        /// </summary>
        public void SetActiveClip(UIClip clip)
        {
            _activeScene.SetActiveClip(ClipHandler.GetSceneElement(clip));
            UserRatingPanel.TrackActionAndTryShowPanel(UserRatingActions.OPEN_SCENE_CLIP);
        }

        /// <summary>
        /// Will open the multi clip editing panel on the scene view.
        /// Only useful for if you need to explicitly select a different clip than the first valid one under a clip player.
        /// </summary>
        public void SetActiveMotion(AnimationClip motion)
        {
            // A motion is always a clip inside ActiveClip, so calling this outside isolation mode
            // throws.
            if (ActiveClip == null)
            {
                throw new NullReferenceException("Trying to set an active motion with ActiveClip being null");
            }

            // The motion is stored without checking that it belongs to ActiveClip. Listeners
            // receive both the motion and its UI item.
            ActiveMotion = motion;
            _mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.MULTICLIP_EDITING_ACTIVE_CLIP_CHANGED);
            onActiveMotionChanged?.Invoke(this, new ActiveMotionChangedEventArgs(ActiveMotion, ActiveUIClipMotion));
        }

        /// <summary>
        /// Does nothing when no clip is active. Otherwise the scene deselects, and the world's
        /// onClearActiveClip event clears the state through World_onClearActiveClip.
        /// </summary>
        public void DeselectActiveClip()
        {
            if (ActiveClip != null)
            {
                _activeScene.DeselectActiveClip();
            }
        }

        /// <summary>
        /// When recorded entities are given and the current selection is not one of them, the
        /// selection moves to the first recorded entity. A null list, as passed on recording stop,
        /// leaves the selection alone. The UI context and visualizer are then switched into or out
        /// of recording mode.
        /// </summary>
        public void SetIsRecording(bool isRecording, IEnumerable<Entity> entitiesBeingRecorded)
        {
            if (entitiesBeingRecorded != null)
            {
                if (!TryGetSelectedEntity(out Entity selectedEntity) || !entitiesBeingRecorded.Contains(selectedEntity))
                {
                    // FirstOrDefault yields an Entity, so the Entity overload of SelectSceneItem
                    // runs and selects the outliner item of that entity's root.
                    SelectSceneItem(entitiesBeingRecorded.FirstOrDefault());
                }
            }
            
            StudioUIManager.uiContextManager.SetIsRecording(isRecording);
            EntityVisualizer.Instance.SetRecordingVisibility(isRecording, entitiesBeingRecorded);
        }

        public void SetIsRecordingCountdownActive(bool isRecordingCountdownActive)
        {
            // The countdown reuses the recording path, passing the entities of the world's
            // recordable clips so they are highlighted before recording starts.
            SetIsRecording(isRecordingCountdownActive, _activeScene.world.GetRecordableClips().GetClipEntities());
        }

        public bool SceneActorsRequireCalibration()
        {
            // True when any element of Actor entity type has a NewtonComponent that reports it
            // needs calibration. Other element types held by ActorHandler are skipped by the type
            // check.
            return ActorHandler.GetAllSceneElements().Any(x => x.GetEntityType() == EntityType.Actor && x.GetComponent<NewtonComponent>().NeedsCalibration());
        }

        /// <summary>
        /// Applies the current ActiveClip to the UI. In isolation mode it listens to world time
        /// updates so coil connection state follows playback. Outside isolation it stops listening
        /// and marks every clip inactive. Then it sets actor interactivity, UI context, visualizer,
        /// coil state and selection, and finally raises onActiveClipChanged.
        /// </summary>
        private void UpdateActiveClipState()
        {
            if (_isInIsolationMode)
            {
                if (_worldAnimationControllerEventVariable.Value is not null)
                {
                    _worldAnimationControllerEventVariable.Value.onTimeUpdated += WorldAnimationController_onTimeUpdated;
                }
            }
            else
            {
                if (_worldAnimationControllerEventVariable.Value is not null)
                {
                    _worldAnimationControllerEventVariable.Value.onTimeUpdated -= WorldAnimationController_onTimeUpdated;
                }

                foreach (UIClip uiClip in ClipHandler.GetAllSceneItems())
                {
                    uiClip.SetIsClipActive(false);
                }
            }
            
            foreach (var uiActor in ActorHandler.GetAllSceneItems())
            {
                // Outside isolation every actor is interactable. Inside it, only actors whose guid
                // appears in the active clip are.
                uiActor.SetIsInteractable(ActiveClip == null ||  ActiveClip.IsEntityWithGuidInClip(uiActor.Guid));
            }
            StudioUIManager.uiContextManager.SetIsInClipIsolationMode(_isInIsolationMode);
            EntityVisualizer.Instance.SetActiveClip(ActiveClip);

            // Coil connection state is recomputed for the active clip. A null clip is passed
            // outside isolation mode.
            CoilProHandler.UpdateCoilsConnectedState(ActiveClip);
            ResolveCoilPairedStatus();
            ResolveCoilVisualization();
            // Entering or leaving isolation always clears the selection. The following
            // TrySetTransformHandles call therefore receives a null item.
            ClearSceneItemSelection();

            SceneTransformHelper.TrySetTransformHandles(SelectedSceneItem, _activeScene);
            // The active clip's item is flagged after the loop above, which otherwise clears the
            // flags outside isolation mode.
            ActiveUIClip?.SetIsClipActive(true);
            onActiveClipChanged?.Invoke(this, new ActiveClipChangedEventArgs(ActiveUIClip, ActiveClip, ActiveMotion, ActiveUIClipMotion));
        }

        /// <summary>
        /// Both fields are cleared before the state is re-applied, so UpdateActiveClipState sees
        /// isolation mode as off.
        /// </summary>
        private void ClearActiveClip()
        {
            ActiveClip = null;
            ActiveMotion = null;
            UpdateActiveClipState();
        }
        #endregion

        #region UIActor Selection

        /// <summary>
        /// This function is for when you want to select a new Entry from the UI
        /// </summary>
        /// <param name="item">The UI entry to set as the active selected entry.</param>
        public void SelectSceneItem(ISceneOutlinerItem item)
        {
            // Selecting the already selected item does nothing and raises no event.
            if (SelectedSceneItem == item)
            {
                return;
            }

            // The previous item is kept so the event can report both the old and the new
            // selection.
            var previouslySelectedItem = SelectedSceneItem;
            SelectedSceneItem = item;
            
            // Transform handles, visualizer selection and outlines all follow the new item. A null
            // item clears them, and its entity resolves to null.
            SceneTransformHelper.TrySetTransformHandles(SelectedSceneItem, _activeScene);
            var entity = GetEntityFromSceneItem(SelectedSceneItem);
            EntityVisualizer.Instance.SelectEntity(entity);
            UpdateSelectedItemRelationships();
            onSelectedSceneItemChanged?.Invoke(this, new SelectedSceneItemChangedEventArgs(SelectedSceneItem, previouslySelectedItem, entity));
        }

        /// <summary>
        /// Clears every outline, then outlines the selected item and each of its secondary
        /// selections, such as linked items. onRelationshipsNeedUpdate fires even when nothing is
        /// selected.
        /// </summary>
        private void UpdateSelectedItemRelationships()
        {
            EntityVisualizer.Instance.DisableOutlineForEveryEntity();
            if (SelectedSceneItem != null)
            {
                ShowOutlineForISceneElement(SelectedSceneItem);
                foreach (var item in SelectedSceneItem.GetSecondarySelections())
                {
                    ShowOutlineForISceneElement(item);
                }
            }
            onRelationshipsNeedUpdate?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// This function is for when you don't have a the actual UIActor to set as selected
        /// </summary>
        /// <param name="entity"></param>
        public void SelectSceneItem(Entity entity)
        {
            // Maps the entity to its root first, so clicking a child part selects the outliner
            // item of the whole asset.
            SelectSceneItem(GetSceneOutlinerItem(entity.root));
        }

        /// <summary>
        /// Identical to SelectSceneItem(null), please use this instead
        /// </summary>
        public void ClearSceneItemSelection()
        {
            // The cast picks the ISceneOutlinerItem overload, because a bare null would match both
            // overloads.
            SelectSceneItem((ISceneOutlinerItem)null);
        }

        #endregion

        #region Request Commands
        public void RequestContextMenu(ISceneOutlinerItem sceneLeftPanelItem)
        {
            // The context menu comes from the handler for the item's type.
            GetSceneElementHandler(sceneLeftPanelItem).RequestContextMenu(sceneLeftPanelItem);
        }

        /// <summary>
        /// Switching items turns off the old follow flag and turns it on for the new item only if
        /// it implements IHasCameraFollow. Any other item, or null, ends following. The request is
        /// raised even when the item is unchanged, so listeners can re-aim at the same target.
        /// </summary>
        public void SetAndRequestCameraFollow(ISceneOutlinerItem item)
        {
            if (CurrentCameraFollowItem != item)
            {
                if (CurrentCameraFollowItem != null)
                {
                    CurrentCameraFollowItem.SetIsFollowedByCamera(false);
                    CurrentCameraFollowItem = null;
                }
                if (item is IHasCameraFollow newFollowItem)
                {
                    CurrentCameraFollowItem = newFollowItem;
                    CurrentCameraFollowItem.SetIsFollowedByCamera(true);
                }
            }
            RequestCameraFollow();
        }

        private void RequestCameraFollow()
        {
            // The args carry the followed item and its entity. Both are null when following has
            // stopped, which listeners read as "stop".
            RequestCameraFollowArgs args = new RequestCameraFollowArgs(CurrentCameraFollowItem, GetEntityFromSceneItem(CurrentCameraFollowItem));
            onRequestCameraFollow?.Invoke(this, args);
        }

        public void RequestCameraFollowSelectedItem()
        {
            // Following the current selection works through the same path as choosing an item
            // directly.
            SetAndRequestCameraFollow(SelectedSceneItem);
        }

        public void RequestStopCameraFollow()
        {
            // Passing null clears the follow item and raises a request with no target.
            SetAndRequestCameraFollow(null);
        }

        public void RequestOpenActorEditPanel(ISceneOutlinerItem actor)
        {
            // Opens the actor profile panel in editing mode for the actor entity behind the given
            // item.
            FloatingPanel.Get<SceneView.UI.ActorProfile.ActorProfileFloatingPanel>(FloatingPanelIdentity.ACTOR_PROFILE_PANEL).OpenActorEdit(ActorHandler.GetSceneElement(actor), ActorProfilePanelMode.EDITING_ACTOR);
        }

        /// <summary>
        /// async void, so every failure is caught here and shown as an error popup instead of
        /// reaching the caller. It creates an actor entity with an actor profile and an animatable
        /// component, places it at a free position, names and fills it from the preset, adds it to
        /// the scene, then selects it, frames it with the front camera and saves its profile.
        /// </summary>
        public async void RequestAddActorFromPreset(IActorProfilePreset preset)
        {
            try
            {
                //Create our actor
                Entity actorEntity = EntityFactory.CreateEntityWithActorProfile();
                actorEntity.AddComponentIfNotExist<AnimatableComponent>();
                // GetFreeNewtonPosition supplies the spawn point so the new actor does not take an
                // occupied spot.
                actorEntity.transform.SetLocalPosition(_activeScene.world.GetFreeNewtonPosition());
                actorEntity.name = preset.PresetName;

                // The preset's profile data is copied onto the new entity's ActorProfileComponent
                // before it joins the scene.
                actorEntity.GetComponent<ActorProfileComponent>().SetFromActorProfileData(preset.PresetData);

                //Create the actor entry in Scene
                if (await _activeScene.CreateSceneElement(actorEntity, RmpAssetType.NONE) == false)
                {
                    // A false result from CreateSceneElement is turned into an exception so the
                    // catch below shows the same popup as other failures.
                    throw new InvalidOperationException("Failed to create an Actor scene element.");
                }

                // The UI follow-up after the awaited scene call is queued on the main thread.
                AsyncThread.RunOnMainThread(() =>
                {
                    //Select the entry in the UI and with Entities3DView
                    SelectSceneItem(actorEntity);

                    //Switch camera to actor from camera panel
                    StudioUIManager.FireOnCameraViewActor(
                        new CameraViewActorArgs(
                            actorEntity,
                            FixedCameraViews.Front,
                            savePreviousCameraView: false));

                    //Save the actor in the devices
                    StudioUIManager.FireOnSaveActorProfile();
                });
            }
            catch (Exception e)
            {
                // Failures here, including the one thrown above, end at an error popup with the
                // scene-add-actor error code.
                ErrorPopupPanel.ShowMessage(ErrorCode.SCENE_ADD_ACTOR_FAILED, e, this.transform);
            }
        }
        /// <summary>
        /// Trims the name and replaces spaces with underscores. For example, "  Day 1 " becomes
        /// "Day_1". The scene receives both the raw and the filtered name, and the folder creation
        /// is tracked after the scene call completes.
        /// </summary>
        public async Task RequestCreateFolder(string folderName)
        {
            string filteredFolderName = folderName.Trim();
            filteredFolderName = filteredFolderName.Replace(' ', '_');

            await _activeScene.CreateFolder(folderName, filteredFolderName, FolderCategory.Clip);
            _mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.CLIP_FOLDER_CREATED);
        }

        /// <summary>
        /// Opens a recording statistics metric and builds a context with the custom clip name. If a
        /// clip folder is selected, the recording goes into that folder. It returns whatever the
        /// world controller's Record reports.
        /// </summary>
        public async Task<bool> RequestRecord(TimeLong time, string clipName)
        {
            _recordingStatisticsMetric = LiveProductionMetricFactory.InitiateNewRecordingStatisticsMetric(StudioRuntimeUnity.activeSceneId, _activeScene.world);
            _recordingContext = new StudioRuntimes.RecordingContext
            {
                CustomClipName = clipName,
                FolderId = null
            };
            // Only a selected clip folder sets FolderId. Any other selection leaves it null, so
            // the clip is not put into a folder.
            if (SelectedSceneItem != null && SelectedSceneItem.ItemType == SceneElementType.CLIP_FOLDER)
            {
                _recordingContext.FolderId = ClipFolderHandler.GetSceneElement(SelectedSceneItem).folderId;
            }
            return await _worldAnimationControllerEventVariable.Value.Record(time, clipName, _recordingContext);
        }

        /// <summary>
        /// Stops the recording through the world controller. On success it closes both metrics,
        /// tracks the new clip and, if asked, makes it the active clip. On failure it logs, fails
        /// the metrics and rethrows. Both recording fields are cleared either way, and the new
        /// clip's guid is returned, or Guid.Empty when no clip came back.
        /// </summary>
        public async Task<Guid> RequestStopRecord(TimeLong stopTimestamp, IProgress<float> progress, bool setActiveClip)
        {
            _recordingStatisticsMetric?.StopMeasuring();
            FinishRecordingMetric finishRecordingMetric = LiveProductionMetricFactory.InitiateNewFinishRecordingMetric(_activeScene.sceneId);
            IClipPlayer? newClip = null;
            try
            {
                // We do not support adding an `activeClip` anymore, therefore we need to force false for `setActiveClip`
                newClip = await _worldAnimationControllerEventVariable.Value.StopRecording(stopTimestamp, progress, forceSetActiveClip:false, setActiveClip);
                finishRecordingMetric.Succeeded(newClip);
                _recordingStatisticsMetric?.CompleteAndPost(newClip);
                TrackRecordedClipMetrics(newClip, _recordingContext);
                if (setActiveClip)
                {
                    // Activation goes through the world, which raises onSetActiveClip and so
                    // enters isolation mode through World_onSetActiveClip.
                    _activeScene.world.SetActiveClip(newClip);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to stop recording in {Scene}", _activeScene.sceneId);
                finishRecordingMetric.Failed(e);
                _recordingStatisticsMetric?.Abort();
                // We rethrow here because we do not handle the exception here and want it to reach above to the outermost caller
                throw;
            }
            finally
            {
                _recordingStatisticsMetric = null;
                _recordingContext = null;
            }
            return newClip?.guid ?? Guid.Empty;
        }

        /// <summary>
        /// Sends one "clip recorded" event per AnimationClip in the player, then one "recording
        /// stopped" event. That event says whether a non-blank custom name was used and whether a
        /// target folder was set.
        /// </summary>
        private void TrackRecordedClipMetrics(IClipPlayer clipPlayer, StudioRuntimes.RecordingContext context)
        {
            // this track means that a new actor clip layer was created
            foreach (var clip in clipPlayer.GetClips())
            {
                _mixPanelTrackingManager.TrackClipRecorded(clip);
            }
            _mixPanelTrackingManager.TrackRecordingStopped(
                clipPlayer,
                !string.IsNullOrWhiteSpace(context.CustomClipName),
                context.FolderId != null);
        }
        #endregion
        
        #region Visualizer Effects
        /// <summary>
        /// Items with no entity behind them get no outline.
        /// </summary>
        public void ShowOutlineForISceneElement(ISceneOutlinerItem item)
        {
            if (TryGetEntityFromSceneItem(item, out Entity entity))
            {
                EntityVisualizer.Instance.SetOutlineStateForEntity(entity, true);
            }
        }
        #endregion

        #region Rename/Remove/Retarget Methods
        /// <summary>
        /// Responds to a rename request from the UI using a RenameEntryArgs.
        /// This has been streamlined so the calls from the UI only are given the base parameters needed and the rest is resolved
        /// in SceneViewManager
        /// </summary>
        /// <param name="renameEntryArgs"></param>
        public void RenameEntryRequest(RenameEntryArgs renameEntryArgs)
        {
            // Renaming is handled by the element handler for the entry's item type.
            GetSceneElementHandler(renameEntryArgs.Entry).RenameSceneElement(renameEntryArgs);
        }
        
        public void RequestRemoveEntity(Entity entity)
        {
            // Entities and clips both go through RequestRemoveSceneElement, which checks
            // deletability and asks for confirmation.
            RequestRemoveSceneElement(entity);
        }
        
        public void RequestRemoveClip(IClipPlayer clip)
        {
            RequestRemoveSceneElement(clip);
        }
        
        public void RequestRemoveEntityComponent(EntityComponent entityComponent)
        {
            // Deleting a component always asks for confirmation. The callback wraps the
            // synchronous RemoveComponent in an async delegate, as the dialog expects, and the
            // dialog receives the error code to use on failure.
            _confirmationDialogPanel.SetValuesAndOpen(
                "Delete component?",
                $"Are you sure you want to delete the component <b>{entityComponent.Name}</b>?",
                async () =>
                {
                    _activeScene.RemoveComponent(entityComponent);
                    await Task.CompletedTask;
                },
                ErrorCode.DELETE_ASSET_COMPONENT_FAILED
            );
        }
        
        /// <summary>
        /// async void. A confirmation is shown only when the folder has contents or the caller
        /// forces it, and its text says whether the clips will be deleted or kept. Otherwise the
        /// folder is removed at once. For a folder holding three clips with deleteContents set, the
        /// text names the three clips it will delete.
        /// </summary>
        public async void RequestRemoveFolder(StudioFolder folder, bool deleteContents, bool forceConfirmDeletion = false)
        {
            if (folder.IsPopulated() || forceConfirmDeletion)
            {
                string folderDescription = $"Are you sure you want to delete the folder <b>{folder.name}</b> from the scene?";
                if (deleteContents)
                {
                    folderDescription += $"\n\nThis will also delete <b>{UiUtilities.SingularPluralCountText(folder.folderContents.Count, "clip")}</b> in this folder.";
                }
                else
                {
                    folderDescription += "\n\nFolder contents will remain in the scene.";
                }
                
                _confirmationDialogPanel.SetValuesAndOpen(
                    "Delete folder?",
                    folderDescription,
                    async () => await RemoveFolder(folder, deleteContents),
                    ErrorCode.DELETE_CLIP_FOLDER_FAILED
                );
            }
            else
            {
                await RemoveFolder(folder, deleteContents);
            }
        }

        /// <summary>
        /// Deletes the folder, optionally with its clips, and tracks the deletion. Failures are
        /// shown as a popup and not rethrown.
        /// </summary>
        public async Task RemoveFolder(StudioFolder folder, bool deleteContents)
        {
            try
            {
                await _activeScene.DeleteFolder(folder, deleteContents);
                _mixPanelTrackingManager.TrackClipFolderDeleted(deleteContents);
            }
            catch (Exception e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.DELETE_CLIP_FOLDER_FAILED, e);
            }
        }

        #endregion

        #region Scene Element Transform

        /// <summary>
        /// Updates the position of the entity in the scene and the UI-component in the corresponding scene list.
        /// </summary>
        /// <param name="handle">A SceneTransformHandle of the Type Position/Rotation/Scale describing the UIActor and entity to update.</param>
        /// <param name="newValue">The new position for the entity.</param>
        /// <param name="commitValue">Whether to save the new position as persistent or not.</param>
        public void ChangeTransform(UIEntityTransform handle, System.Numerics.Vector3 newValue, bool commitValue = false)
        {
            // A differing value updates the handle and stops camera follow, since moving the
            // target would fight the camera. Saving and analytics run whenever commitValue is
            // true, even without a change. For example, a drag can send uncommitted values and
            // finish with one committed call.
            if (handle.GetValue() != newValue)
            {
                handle.UpdateValue(newValue);
                RequestStopCameraFollow();
            }

            if (commitValue)
            {
                handle.SaveValue();
                _mixPanelTrackingManager.TrackEntityTransformChanged(handle.Entity.GetEntityType(), handle.Type);
            }
        }
        #endregion

        #region Export
        
        public void ChangeExportOptions(ExportOptions newOptions)
        {
            // The old options are read before the change so the scene and analytics receive both
            // values.
            var oldExportOptions = GetExportOptions();

            // The scene receives the setter delegate together with the new and old options and
            // applies the change through that setter.
            _activeScene.ChangeExportOptions(_setExportOptions, newOptions, oldExportOptions);
            _mixPanelTrackingManager.TrackExportOptionsChanged(newOptions, oldExportOptions);
        }

        /// <summary>
        /// Writes the options to player prefs. When the prefs raise onExportOptionsUpdated,
        /// PlayerPrefs_onExportOptionsUpdated re-raises it to this presenter's listeners.
        /// </summary>
        private readonly Action<ExportOptions> _setExportOptions = (ExportOptions options) =>
        {
            StudioRuntimeUnity.playerPrefs.UpdateExportOptions(options);
        };

        public ExportOptions GetExportOptions()
        {
            // Export options live in player prefs, not in the scene.
            return StudioRuntimeUnity.playerPrefs.ExportOptions;
        }

        #endregion 

        #region Actor Profile Edit
        /// <summary>
        /// Entering edit mode records whether playback was running and pauses it. Leaving edit mode
        /// resumes playback only if it had been running, then resets the flag. Visualizer and UI
        /// context are switched in both directions.
        /// </summary>
        public void SetActorProfileEditState(bool isEditing, Entity actorBeingEdited)
        {
            if (isEditing)
            {
                _prevIsPlayingState = _worldAnimationControllerEventVariable.Value.isPlaying;
                _worldAnimationControllerEventVariable.Value.Pause();
            }
            else if (_prevIsPlayingState)
            {
                _worldAnimationControllerEventVariable.Value.Play();
                _prevIsPlayingState = false;
            }
            EntityVisualizer.Instance.SetActorProfileEditVisibility(isEditing, actorBeingEdited);

            StudioUIManager.uiContextManager.SetIsActorProfileEditActive(isEditing);
        }
        #endregion

        #region Live Input Devices

        public void PairLiveInputWithActor(NewtonComponent newtonComponent, BaseLiveInputComponent baseLiveInputComponent)
        {
            try
            {
                // Records whether a coil was already attached before pairing, so the check below
                // can tell a newly attached coil apart.
                bool hadCodPro = CoilProHelper.IsCoilProAttached(newtonComponent, out CoilProComponent _);
                
                // The pairing manager may also pair other connected devices when auto-pairing is
                // enabled. It returns the list of inputs it paired.
                List<BaseLiveInputComponent> pairedLiveInputs = _inputPairingManager.PairLiveInputWithActor(
                    _activeScene,
                    newtonComponent,
                    baseLiveInputComponent,
                    _autoPairConnectedDevices);
                // A null list means nothing was paired. The method returns without analytics,
                // though the finally block still counts the action.
                if (pairedLiveInputs == null)
                {
                    return;
                }

                // If a new Coil Pro was paired with the actor, we also want to return it for pairing analytics
                CoilProComponent coilProComponent = null;
                // Only a coil that became attached during this call is added to the list sent to
                // analytics.
                bool foundCoilPro = !hadCodPro && CoilProHelper.IsCoilProAttached(newtonComponent, out coilProComponent);
                if (foundCoilPro)
                {
                    pairedLiveInputs.Add(coilProComponent);
                }

                _mixPanelTrackingManager.TrackLiveInputDevicesPaired(pairedLiveInputs);

                // A mismatched left/right glove pair is reported to analytics separately.
                if (InputDeviceUtilities.HasInvalidSmartglovesPair(
                        newtonComponent,
                        out IJalvorixDevice left,
                        out IJalvorixDevice right))
                {
                    _mixPanelTrackingManager.TrackSmartgloveInvalidPair(left, right);
                }
                return;
            }
            catch (EntitlementAccessViolationException)
            {
                // An entitlement violation during pairing opens the face-capture paywall instead
                // of an error.
                FloatingPanel.Get<GenericPaywallFloatingPanel>(FloatingPanelIdentity.COMMERCIAL_FLOWS_GENERIC_MODAL)
                    .SetPaywallTypeAndOpen(GenericPaywallTypes.FACE_CAPTURE, "face_capture_pairing");
            }
            finally
            {
                // Runs on success, on an early return and after the paywall case alike.
                UserRatingPanel.TrackActionAndTryShowPanel(UserRatingActions.LIVE_INPUT_PAIRED);
            }
        }

        public void UnpairInputDeviceFromActorOfType(InputDeviceTypes deviceType, NewtonComponent newtonComponent)
        {
            // Passes the auto-pair setting so the manager can apply its pairing rules on unpair.
            _inputPairingManager.UnpairDeviceTypeFromActor(deviceType, _activeScene, newtonComponent, _autoPairConnectedDevices);
        }

        public void UnpairAllInputDevicesFromActor(NewtonComponent newtonComponent)
        {
            // Unpairs every input device from the actor in this scene.
            _inputPairingManager.UnpairAllInputDevicesFromActor(_activeScene, newtonComponent);
        }
        #endregion
        
        #region Scene Element-Related Methods
        public ISceneElementHandler GetSceneElementHandler(SceneElementType type)
        {
            // NONE is the only type mapped to null. Any other type missing from the table throws
            // KeyNotFoundException.
            if (type == SceneElementType.NONE)
            {
                return null;
            }
            return _sceneElementHandlers[type];
        }

        public ISceneElementHandler GetSceneElementHandler(ISceneElement sceneElement)
        {
            // The overloads resolve the handler from the element's type or the item's ItemType,
            // then ask it for the matching item or element.
            return GetSceneElementHandler(sceneElement.GetSceneElementType());
        }

        public ISceneElementHandler GetSceneElementHandler(ISceneOutlinerItem sceneItem)
        {
            return GetSceneElementHandler(sceneItem.ItemType);
        }

        public ISceneOutlinerItem GetSceneOutlinerItem(ISceneElement sceneElement)
        {
            return GetSceneElementHandler(sceneElement).GetSceneItem(sceneElement);
        }

        public ISceneElement GetSceneElement(ISceneOutlinerItem item)
        {
            return GetSceneElementHandler(item).GetSceneElement(item);
        }

        public bool TryGetSelectedEntity(out Entity selectedEntity)
        {
            // False when nothing is selected or the selected item has no entity-based handler.
            return TryGetEntityFromSceneItem(SelectedSceneItem, out selectedEntity);
        }

        public bool TryGetSelectedActor(out UIActor uiActor, out Entity actorEntity, out NewtonComponent newtonComponent, out IActorClip actorClip)
        {
            // All out values start null, so a failed lookup never leaves one partly filled.
            uiActor = null;
            actorEntity = null;
            actorClip = null;
            
            // There was no item selected in the Outliner
            // We default to getting the actors of the active clip
            // This results in a lot of exclusions that we can not do without explicitly selecting something in the Outliner
            //  Characters as well as inactive IActorClips in Clip Players are ignored in this
            //  LiveInputs are ignored as well, because a selection of those will always set SelectedSceneItem
            //
            //  This also means that if in isolation mode and an Actor is selected in the Outliner, we do use the Actor and not the active clip Actor
            if (SelectedSceneItem == null)
            {
                // Only an active motion that is an IActorClip with a main target entity provides
                // the actor.
                IActorClip activeClip = ActiveMotion as IActorClip;
                
                if (activeClip != null && activeClip.TryGetMainTargetEntity(out actorEntity))
                {
                    actorClip = activeClip;
                    uiActor = ActorHandler.GetSceneItem(actorEntity);
                }
            }
            // We use the selected Sceneitem to get the actors.
            else
            {
                // An actor item is used as is. A character is used only when it is retargeted to
                // an actor. A clip is used only when it is the active clip, giving the active
                // motion's target actor. Any other item leaves uiActor null and the result false.
                switch (SelectedSceneItem)
                {
                    case UIActor actor:
                        uiActor = actor;
                        break;
                    case UICharacter uiCharacter when uiCharacter.RetargetedTo is UIActor adaptingActor:
                        uiActor = adaptingActor;
                        break;;
                    case UIClip uiClip when uiClip == ActiveUIClip:
                        uiActor = ActiveUIClipMotion.TargetActor;
                        break;;
                }

                if (uiActor != null)
                {
                    // The actor clip is looked up from the entity through WorldHelper. It may not
                    // be found, which makes the result false.
                    actorEntity = ActorHandler.GetSceneElement(uiActor);
                    WorldHelper.TryGetActorClip(actorEntity, out actorClip);
                }
            }

            // The null-conditional read leaves newtonComponent null when no actor entity was
            // found.
            newtonComponent = actorEntity?.GetComponent<NewtonComponent>();
            
            // True only when the item, entity, NewtonComponent and actor clip were all found.
            return uiActor != null &&
                   actorEntity != null &&
                   newtonComponent != null &&
                   actorClip != null;
        }

        public bool TryGetSelectedRetargetedActor(out UIActor retargetedActor, out RetargetedSkinSourceComponent retargetedSkinSourceComponent)
        {
            retargetedActor = null;
            retargetedSkinSourceComponent = null;

            // Needs a fully resolved selected actor whose entity is retargeted to a character. The
            // retarget component comes from that check.
            if (TryGetSelectedActor(out UIActor actor, out Entity actorEntity, out NewtonComponent _, out IActorClip _) &&
                RetargetingHelper.IsRetargetedToCharacter(actorEntity, out Entity _, out retargetedSkinSourceComponent))
            {
                retargetedActor = actor;
            }

            return retargetedActor != null && retargetedSkinSourceComponent != null;
        }

        public bool TryGetSelectedLiveInput(out UILiveInput liveInput, out BaseLiveAction liveAction)
        {
            liveInput = null;
            liveAction = null;
            // Only a selected UILiveInput qualifies. Its live action comes from LiveInputHandler.
            if (SelectedSceneItem is not UILiveInput selectedLiveInput)
            {
                return false;
            }

            liveInput = selectedLiveInput;
            liveAction = liveInput != null ? LiveInputHandler.GetSceneElement(liveInput) : null;
            
            return liveInput != null && liveAction != null;
        }

        public bool TryGetSelectedCoilPro(out UICoilDevice coil, out CoilProComponent coilProComponent)
        {
            // A coil may be selected directly, or it may come from a selected actor that has one
            // attached.
            if (SelectedSceneItem is UICoilDevice selectedCoil)
            {
                coil = selectedCoil;
            }
            else if (TryGetSelectedActor(out UIActor uiActor, out Entity _, out NewtonComponent _, out IActorClip _) && uiActor.IsCoilProAttached)
            {
                coil = uiActor.AttachedCoil;
            }
            else
            {
                coil = null;
            }
            
            // The CoilProComponent is read from the coil's scene element. True requires both the
            // item and the component.
            coilProComponent = coil == null ? null : CoilProHandler.GetSceneElement(coil).GetComponent<CoilProComponent>();
            return coil != null && coilProComponent != null;
        }

        private void SetFaceCaptureCorrections(IActorClip clip, FaceCorrectionConfiguration corrections)
        {
            // Every face-capture correction change goes through this scene call. The public
            // wrappers differ only in which analytics event they send.
            _activeScene.ChangeFaceCaptureConfiguration(clip, corrections);
        }

        public void SetFaceCaptureCorrectionFilter(IActorClip clip, FaceCorrectionConfiguration corrections, ActorFaceFilters filter, bool changedTo, FaceCaptureComponent component)
        {
            SetFaceCaptureCorrections(clip, corrections);
            _mixPanelTrackingManager.TrackFaceFilterToggled(filter, changedTo, component);
        }

        public void ResetFaceCaptureCorrectionsFilterValues(IActorClip clip, FaceCorrectionConfiguration corrections, ActorFaceFilters filter, FaceCaptureComponent component)
        {
            SetFaceCaptureCorrections(clip, corrections);
            _mixPanelTrackingManager.TrackFaceFilterValuesReset(filter, component);
        }

        public void SetFaceCaptureCorrectionModifier(IActorClip clip, FaceCorrectionConfiguration corrections, ActorFaceModifiers modifier, float changedFrom, float changedTo, FaceCaptureComponent component)
        {
            // An unchanged modifier value is ignored, so sliders that report their start value add
            // no scene change or event.
            if (changedFrom == changedTo)
            {
                return;
            }
            SetFaceCaptureCorrections(clip, corrections);
            _mixPanelTrackingManager.TrackFaceModifierValueChanged(modifier, changedFrom, changedTo, component);
        }

        public void ResetFaceCaptureCorrections(IActorClip clip, FaceCaptureComponent component)
        {
            // Resetting clears the whole face configuration in the scene and is tracked as an "all
            // filters reset".
            _activeScene.ResetFaceCaptureConfiguration(clip);
            _mixPanelTrackingManager.TrackAllFaceFilterValuesReset(component);
        }

        public void SetSelectedFaceCaptureCorrections(FaceCorrectionConfiguration corrections)
        {
            // Without a fully resolved selected actor and clip, the change is only logged.
            if (!TryGetSelectedActor(out _, out _, out _, out IActorClip activeClip))
            {
                _logger.Error("No selected Actor in scene to apply a {Corrections} to", nameof(FaceCorrectionConfiguration));
                return;
            }
            SetFaceCaptureCorrections(activeClip, corrections);
        }

        /// <summary>
        /// False when no actor clip is selected or it has no face layer. A face layer without a
        /// FaceCaptureConstraint throws. Otherwise the capture component is resolved from the face
        /// action's animatables.
        /// </summary>
        public bool TryGetSelectedFaceCaptureConstraint(out FaceCaptureConstraint constraint, out IActorClip actorClip, out FaceCaptureComponent component)
        {
            constraint = null;
            actorClip = null;
            component = null;
            if (!TryGetSelectedActor(out _, out _, out _, out actorClip) || !actorClip.HasFaceLayer())
            {
                return false;
            }
            BaseAction faceAction = actorClip.GetFaceLayer().action;

            constraint =
                faceAction.GetFirstConstraintByType<FaceCaptureConstraint>()
                ?? throw new InvalidOperationException(
                    "Selected ActorClip's Face Layer does not have a FaceCaptureConstraint");
            component = constraint.faceCaptureSource.GetReferencedComponent(faceAction.animatables.ToArray());
            return constraint != null;
        }

        /// <summary>
        /// Changes the clip motion's main target to the new actor's AnimatableComponent through the
        /// scene. Any failure is logged and rethrown as ErrorCodeException with the set-target
        /// error code.
        /// </summary>
        public void SetClipMotionActorTarget(UIClipMotion motion, UIActor newTargetActor)
        {
            try
            {
                AnimationClip animationClip = ClipHandler.GetAnimationClip(motion.Guid);
                AnimatableComponent newTargetActorAnimatableComponent = ActorHandler.GetSceneElement(newTargetActor).GetComponent<AnimatableComponent>();
                _activeScene.SetClipMainTarget(animationClip, newTargetActorAnimatableComponent);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to set new target actor for clip");
                throw new ErrorCodeException(ErrorCode.SET_CLIP_ACTOR_TARGET_FAILED, e);
            }
        }

        #endregion

        #region EVENT-HANDLERS

        private void PlayerPrefs_onExportOptionsUpdated(object sender, ExportOptions e)
        {
            // Re-raises player-pref export option changes as this presenter's own event.
            onExportOptionsUpdated?.Invoke(this, e);
        }

        private void NoSceneClipDurationLimitation_onValueChanged(object sender, bool e)
        {
            // The feature flag changes whether the clip-duration limit applies, so the limit is
            // re-evaluated.
            UpdateTotalSceneClipsDuration();
        }

        private void SceneLiveActions_onItemAdded(object sender, BaseLiveAction liveAction)
        {
            // Live actions added after load become outliner items in the same way as those present
            // at load, but with addedOnSceneLoad set to false.
            AddSceneElement(liveAction, false);
        }

        private void SceneLiveActions_onItemRemoved(object sender, BaseLiveAction liveAction)
        {
            RemoveSceneElement(liveAction);
        }

        private void World_onRecordingStarted(object sender, OnRecordingStartedEventArgs args)
        {
            // Recording start passes the recorded entities so the selection and visualizer focus
            // on them.
            SetIsRecording(true, args.EntitiesBeingRecorded);
        }
        
        private void World_onRecordingStopped(object sender, OnRecordingStoppedEventArgs args)
        {
            // Recording stop passes null, so the selection is left as it is.
            SetIsRecording(false, null);
        }

        /// <summary>
        /// Mirrors a world pairing change onto the UI. When paired, the actor comes from the live
        /// clip's main target entity, and a missing one throws. When unpaired, the live input's
        /// current PairedActor is used, read before PairEntries clears it. Then the recording gate,
        /// outlines and listeners are updated.
        /// </summary>
        private void World_onPairStatusUpdated(object sender, PairStatusEventArgs args)
        {
            UILiveInput uiLiveInput = LiveInputHandler.GetSceneItem(args.LiveAction);
            LiveInputPairArgs liveInputPairArgs;
            if (args.WasPaired)
            {
               if (!args.LiveClip.TryGetMainTargetEntity(out Entity actorEntity))
               {
                   throw new InvalidOperationException("Cannot find main target entity for live clip " + args.LiveClip.name);
               }

               UIActor pairedActor = ActorHandler.GetSceneItem(actorEntity);
               liveInputPairArgs = new LiveInputPairArgs(uiLiveInput, pairedActor, args.WasPaired);
            }
            else
            {
                liveInputPairArgs = new LiveInputPairArgs(uiLiveInput, uiLiveInput.PairedActor, args.WasPaired);
            }
            
            PairEntries(liveInputPairArgs);
            CheckAndSetIsReadyToRecord();
            UpdateSelectedItemRelationships();
            onActorPairingChanged?.Invoke(this, liveInputPairArgs);
        }

        private void World_onSetActiveClip(object sender, ActiveClipEventArgs e)
        {
            // Every active clip change starts at the clip's first valid motion. SetActiveMotion
            // can choose another one later.
            ActiveClip = e.Clip;
            ActiveMotion = ActiveClip.GetFirstValidClip();
            UpdateActiveClipState();
        }

        private void World_onClearActiveClip(object sender, ActiveClipEventArgs e)
        {
            ClearActiveClip();
        }

        private void RootEntities_onItemAdded(object sender, Entity entity)
        {
            // Queued on the main thread under a key built from the entity's guid. The visualizer
            // learns about the entity before its outliner item exists.
            AsyncThread.RunUniqueActionOnMainThread(
                $"Visualize_{entity.guid}_mirror",
                () =>
                {
                    EntityVisualizer.Instance.OnEntityCreated(entity);
                    AddSceneElement(entity, false);
                });
        }

        private void RootEntities_onItemRemoved(object sender, Entity entity)
        {
            // Removal is the reverse order: the outliner item goes first, then the visualizer
            // drops the entity.
            AsyncThread.RunUniqueActionOnMainThread(
                $"Remove_{entity.guid}_mirror",
                () =>
                {
                    RemoveSceneElement(entity);
                    EntityVisualizer.Instance.OnEntityRemoved(entity);
                });
        }

        private void ClipFolders_onItemAdded(object sender, StudioFolder folder)
        {
            // New folders arrive here with addedOnSceneLoad set to false, so AddSceneElement puts
            // them into rename mode.
            AddSceneElement(folder, false);
        }
        
        private void ClipFolders_onItemRemoved(object sender, StudioFolder folder)
        {
            RemoveSceneElement(folder);
        }

        private void SceneAnimationClips_onItemAdded(object sender, IClipPlayer clip)
        {
            // Clip players added or removed after load also update the scene's total clip duration
            // through AddSceneElement and RemoveSceneElement.
            AddSceneElement(clip, false);
        }

        private void SceneAnimationClips_onItemRemoved(object sender, IClipPlayer clip)
        {
            RemoveSceneElement(clip);
        }

        #region ENTRY-SPECIFIC HANDLERS

        private void ActiveScene_onActorRetargetUpdated(
            NewtonComponent actor,
            AnimatableComponent previousTarget,
            AnimatableComponent newTarget)
        {
            // Both targets may be null. Characters are found through the root of the target
            // entity, since the target component may sit on a child.
            bool hasNewTarget = newTarget != null;
            UIActor uiActor = ActorHandler.GetSceneItem(actor.entity);
            UICharacter prevRetargetingCharacter = previousTarget != null ? CharacterHandler.GetSceneItem(previousTarget.entity.root) : null;
            UICharacter newRetargetingCharacter = hasNewTarget ? CharacterHandler.GetSceneItem(newTarget.entity.root) : null;

            // The old link is broken before the new one is made, so an actor moving between
            // characters ends up linked only to the new one.
            if (prevRetargetingCharacter != null)
            {
                RetargetEntry(new RetargetingArgs(uiActor, prevRetargetingCharacter, false));
            }
            if (newRetargetingCharacter != null)
            {
                RetargetEntry(new RetargetingArgs(uiActor, newRetargetingCharacter, true));
                // Only establishing a new retarget is tracked and counted towards the rating
                // prompt, not a plain un-retarget.
                _mixPanelTrackingManager.TrackActorCharacterRetargeted(uiActor.Guid, newRetargetingCharacter.Guid);
                UserRatingPanel.TrackActionAndTryShowPanel(UserRatingActions.CHARACTER_RETARGETED);
            }

            // If the camera follows the actor or either character, the follow request is refreshed
            // with the new target set.
            if (CurrentCameraFollowItem == uiActor || CurrentCameraFollowItem == prevRetargetingCharacter || CurrentCameraFollowItem == newRetargetingCharacter)
            {
                RequestCameraFollow();
            }

            // Handles are rebuilt when the selection is one of the affected items, since what they
            // move may have changed.
            if (SelectedSceneItem == uiActor || SelectedSceneItem == newRetargetingCharacter || SelectedSceneItem == prevRetargetingCharacter)
            {
                SceneTransformHelper.TrySetTransformHandles(SelectedSceneItem, _activeScene);
            }

            EntityVisualizer.Instance.UpdateActiveClipVisibility();
            UpdateSelectedItemRelationships();
            onActorRetargetingChanged?.Invoke(this, new ActorRetargetingChangedEventArgs(uiActor, newRetargetingCharacter));
        }

        #endregion

        private void ActiveScene_onSceneElementUpdated(object sender, SceneElementUpdatedArgs e)
        {
            // Elements without a scene element type have no outliner item, so their metadata is
            // skipped.
            if (e.SceneElement.GetSceneElementType() == SceneElementType.NONE)
            {
                return;
            }
            UpdateSceneItemMetadata(e.SceneElement);
        }

        private void ActiveScene_onSceneElementFolderChangeArgs(object sender, SceneElementFolderChangeArgs folderChangedArgs)
        {
            // Remove operations are ignored. A null destination moves the clip out of any folder
            // to the root.
            if (folderChangedArgs.operation == StudioSceneFolderOperation.Remove)
            {
                return;
            }
            UIClip clip = ClipHandler.GetSceneItem(folderChangedArgs.element);
            UIClipFolder folder = folderChangedArgs.destination == null ? null : ClipFolderHandler.GetSceneItem(folderChangedArgs.destination);
            ChangeOutlinerItemFolder(clip, folder);
        }

        private void World_OnLiveActorClipAddCoil(object sender, LiveActorClipAddCoilEventArg e)
        {
            try
            {
                // Probes whether the coil's outliner item exists yet. A KeyNotFoundException means
                // the coil root has not been added, so the call is logged and skipped.
                _ = CoilProHandler.GetSceneItem(e.CoilRootEntity);
            }
            catch (KeyNotFoundException)
            {
                _logger.Warning(
                    "World_OnLiveActorClipAddCoil called before the Coil Pro root entity (Guid: {Guid}) has been added to the scene",
                    e.CoilRootEntity.guid);

                return;
            }
            // if we do not run this on the main thread, this causes issues in the case that an action gets processed
            // during the PlayByFrame of the world that is driven by UpdateScene
            AsyncThread.RunOnMainThread(() => ResolveCoilPairedStatus());
        }

        private void LiveInputHandler_onLiveStateChanged(object sender, UILiveInput e)
        {
            // A live-state change can affect the recording gate, coil links, device checks and
            // outlines, so all of them are refreshed before listeners are told.
            CheckAndSetIsReadyToRecord();
            ResolveCoilPairedStatus();
            SceneDeviceChecker.OnLiveActionConnectionStateChanged(e, e.IsLive);
            UpdateSelectedItemRelationships();
            onInputDeviceStateChanged?.Invoke(this, e);
        }

        private void LiveInputHandler_onCoilProConnectedStateChanged(object sender, UILiveInput e)
        {
            // A coil connection change affects only the coil links and coil drawings.
            ResolveCoilPairedStatus();
            ResolveCoilVisualization();
            onInputDeviceStateChanged?.Invoke(this, e);
        }

        private void CoilProHandler_onLiveStateChanged(object sender, UICoilDevice e)
        {
            // A coil's own live-state change also rechecks residual electromagnetic state across
            // devices.
            ResolveCoilPairedStatus();
            ResolveCoilVisualization();
            SceneDeviceChecker.OnCoilProConnectionStateChanged(e);
            SceneStateChecker.CheckAnyDeviceEmfResidualState();
            UpdateSelectedItemRelationships();
            onInputDeviceStateChanged?.Invoke(this, e);
        }

        private void WorldAnimationController_onTimeUpdated(object sender, TimeUpdateEventArgs e)
        {
            // Runs on each time update while in isolation mode, so coil connection state follows
            // playback through the active clip.
            CoilProHandler.UpdateCoilsConnectedState(ActiveClip);
        }

        private void EntityHandler_onVisibilityChanged(object sender, IHasVisibilityState e)
        {
            // Visibility always feeds the recording gate. The camera request is refreshed only
            // when the changed item is followed, or is retargeted to the followed item.
            CheckAndSetIsReadyToRecord();
            if (e != CurrentCameraFollowItem && (e is not IRetargetable retargetable || retargetable.RetargetedTo != CurrentCameraFollowItem))
            {
                return;
            }
            RequestCameraFollow();
        }

        private void ClipHandler_onClipMotionChanged(object sender, ClipMotionChangedArgs args)
        {
            // The actor is the clip's main target entity, or null when the clip has none.
            UIActor actor =
                args.AnimationClip.TryGetMainTargetEntity( out Entity actorEntity) ?
                    ActorHandler.GetSceneItem(actorEntity) :
                    null;

            // Nothing happens if the item already shows this target. Otherwise visibility, the
            // item, a warning toast and listeners are all updated.
            if (args.ClipMotion.TargetActor != actor)
            {
                EntityVisualizer.Instance.UpdateActiveClipVisibility();
                args.ClipMotion.SetTargetActor(actor);
                if (actor != null)
                {
                    NotificationSystem.Log("Target actor of " + args.ClipMotion.Name + " changed to " + actor.Name, NotificationType.WARNING);
                }
                else
                {
                    NotificationSystem.Log("No target actor set on " + args.ClipMotion.Name, NotificationType.WARNING);
                }

                onClipMotionTargetActorChanged?.Invoke(this, new ClipMotionTargetActorChangedEventArgs(args.ClipMotion, actor));
            }
        }

        private void ClipHandler_onClipSelectedForExportChanged(object sender, UIClip clip)
        {
            // Keeps ClipsToExport matching the clip's flag. Adding is not guarded against
            // duplicates here.
            if (clip.IsSelectedForExport)
            {
                ClipsToExport.Add(clip);
            }
            else
            {
                ClipsToExport.Remove(clip);
            }
        }

        public bool IsLiveCoilProConstraintActive()
        {
            CoilProLiveAction action = _activeScene.world.GetCoilProLiveAction();
            // False when the world has no coil live action or it has no
            // SmartglovesCoilProConstraint.
            return action?.GetFirstConstraintByType<SmartglovesCoilProConstraint>()?.isConstraintActive == true;
        }

        public void CoilUseCustomHeightRequest(UICoilDevice uiCoilDevice, bool useCustomHeight)
        {
            // After the scene applies the setting, the UI copies the component's value back, so it
            // shows the stored state rather than the request.
            CoilProComponent coilProComponent = CoilProHandler.GetCoilProComponent(uiCoilDevice);
            _activeScene.SetCoilUsesCustomHeight(coilProComponent, useCustomHeight);
            uiCoilDevice.SetUsesCustomHeight(coilProComponent.UseCustomHeight);
            _mixPanelTrackingManager.TrackCoilProUseCustomHeightToggled(useCustomHeight);
        }

        public void CoilToggleUseCustomHeightRequest(UICoilDevice uiCoilDevice)
        {
            // The toggle variants derive the new value by inverting the item's current UI state.
            CoilUseCustomHeightRequest(uiCoilDevice, !uiCoilDevice.UsesCustomHeight);
        }
        
        public IFloatChangeHandle RequestCoilHeightHandle(UICoilDevice selectedCoil)
        {
            return CoilProHandler.GetCoilHeightHandle(selectedCoil, _activeScene);
        }

        public void CoilVisibilityChangeRequest(UICoilDevice uiCoilDevice, bool visible)
        {
            // Visibility is treated as two states here: visible maps to FULLY_VISIBLE and hidden
            // to HIDE. The previous state is worked out from the item for analytics.
            EntityVisibilityState previousState = uiCoilDevice.IsVisible ? EntityVisibilityState.FULLY_VISIBLE : EntityVisibilityState.HIDE;
            EntityVisibilityState newState = visible ? EntityVisibilityState.FULLY_VISIBLE : EntityVisibilityState.HIDE;
            CoilProComponent coilProComponent = CoilProHandler.GetCoilProComponent(uiCoilDevice);
            _activeScene.ChangeCoilProVisibility(coilProComponent, newState);

            _mixPanelTrackingManager.TrackAssetVisibilityChanged(coilProComponent.entity.GetEntityType(), previousState, newState);
        }
        
        public void CoilVisibilityToggleRequest(UICoilDevice uiCoilDevice)
        {
            CoilVisibilityChangeRequest(uiCoilDevice, !uiCoilDevice.IsVisible);
        }
        
        public void CoilCaptureSpaceVisibilityChangeRequest(UICoilDevice uiCoilDevice, bool visible)
        {
            _activeScene.ChangeCoilCaptureSpaceVisibility(CoilProHandler.GetCoilProComponent(uiCoilDevice), visible);
            _mixPanelTrackingManager.TrackCoilProCaptureSpaceVisibilityToggled(visible);
        }
        
        public void CoilCaptureSpaceVisibilityToggleRequest(UICoilDevice uiCoilDevice)
        {
            CoilCaptureSpaceVisibilityChangeRequest(uiCoilDevice, !uiCoilDevice.IsCaptureSpaceVisible);
        }

        public void CoilInvertRequest(UICoilDevice uiCoilDevice, bool inverted)
        {
            _activeScene.FlipCoilPro(CoilProHandler.GetCoilProComponent(uiCoilDevice), inverted);
            uiCoilDevice.SetIsInverted(inverted);
            _mixPanelTrackingManager.TrackCoilProCeilingMountedToggled(inverted);
        } 

        public void CoilInvertToggleRequest(UICoilDevice uiCoilDevice)
        {
            CoilInvertRequest(uiCoilDevice, !uiCoilDevice.IsInverted);
        }

        public void CoilSetPositionToWorldOrigin(UICoilDevice uiCoilDevice)
        {
            // Moves the coil back to the world origin through the scene.
            _activeScene.ResetCoilProToOrigin(CoilProHandler.GetCoilProComponent(uiCoilDevice));
        }

        public void CoilRemoveFromScene(UICoilDevice uiCoilDevice)
        {
            if (uiCoilDevice.IsLive)
            {
                throw new InvalidOperationException("Cannot remove a connected Coil Pro from a scene");
            }
            throw new NotImplementedException("Cannot yet remove a Coil Pro from a scene");
        }

        /// <summary>
        /// Only visualizes if the coil is setup to show its diagram combined with all Actors that are currently paired with it
        /// </summary>
        /// <param name="coil">The coil to visualize the bounding box for</param>
        private void VisualizeCoilDevicesBoundingBox(UICoilDevice coil)
        {
            List<Entity> pairedActors = new();
            foreach (var affectedLiveInput in coil.AffectedInputDevices)
            {
                if (affectedLiveInput.HasPairedActor && affectedLiveInput.IsLive )
                {
                    pairedActors.Add(ActorHandler.GetSceneElement(affectedLiveInput.PairedActor));
                }
            }

            EntityVisualizer.Instance.ShowBoundingBoxForEntities(CoilProHandler.GetSceneElement(coil), pairedActors);
        }
        
        public IFloatChangeHandle RequestCoilProResidualVolumeThresholdHandle(UICoilDevice selectedCoil)
        {
            // The threshold handle is created by the coil handler for this scene.
            return CoilProHandler.CoilProResidualVolumeThresholdHandle(selectedCoil, _activeScene);
        }
        
        public void SetCoilProResidualVolumeVisible(UICoilDevice uiCoilDevice, bool isVisible)
        {
            // Residual volume visibility goes through the scene and is always tracked.
            _activeScene.ChangeCoilProResidualVolumeVisible(CoilProHandler.GetCoilProComponent(uiCoilDevice), isVisible);
            _mixPanelTrackingManager.TrackCoilProResidualVolumeVisibilityChanged(isVisible);
        }
        
        public void ResetCoilProResidualVolume(UICoilDevice uiCoilDevice, bool resetByUser)
        {
            // The reset acts directly on the component. Analytics are sent only for resets the
            // user started.
            CoilProHandler.GetCoilProComponent(uiCoilDevice).ResetResidualVolume();
            if (resetByUser)
            {
                _mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.COIL_PRO_RESIDUAL_VOLUME_RESET);
            }
        }
        
        public void ResetCoilProResidualVolume(CoilProComponent coilPro, bool resetByUser)
        {
            // Component overload: looks up the coil item from the component's entity and reuses
            // the item overload.
            ResetCoilProResidualVolume(CoilProHandler.GetSceneItem(coilPro.entity), resetByUser);
        }
        
        public void SetCoilProResidualVolumeDrawType(UICoilDevice uiCoil, VolumeDrawType drawType)
        {
            // The draw type is written straight to the component, not through the scene.
            // RaiseOnValueUpdated then refreshes the coil item's UI.
            CoilProHandler.GetCoilProComponent(uiCoil).ResidualVolumeDrawType = drawType;
            uiCoil.RaiseOnValueUpdated();
        }
        
        /// <summary>
        /// This sets the visibility state of all meshes for entities in this asset. 
        /// </summary>
        /// <param name="animatableComponent">The AnimatableComponent with the MeshGroup. This could be for instance an actor or a Coil Pro.</param>
        /// <param name="newState">The new desired visibility state</param>
        public void ChangeMeshVisibilityState(AnimatableComponent animatableComponent, MeshVisibilityState newState)
        {
            // The previous state is read before the scene changes it, so analytics get the correct
            // before and after values.
            MeshVisibilityState previousState = animatableComponent.HumanoidMeshVisibilityState;
            _activeScene.ChangeHumanoidMeshVisibilityState(animatableComponent, newState);

            _mixPanelTrackingManager.TrackMeshVisibilityChanged(animatableComponent.entity.GetEntityType(), previousState, newState);
        }
        
        /// <summary>
        /// This sets the visibility state of the main mesh that represents given entity.
        /// </summary>
        /// <param name="animatableComponent">the entities AnimatableComponent to change</param>
        /// <param name="newState">The new desired visibility state</param>
        public void SetEntityVisibilityState(AnimatableComponent animatableComponent, EntityVisibilityState newState)
        {
            // Same pattern as the mesh variant, for the entity's main visibility state.
            EntityVisibilityState previousState = animatableComponent.entityVisibilityState;
            _activeScene.ChangeEntityVisibilityState(animatableComponent, newState);

            _mixPanelTrackingManager.TrackAssetVisibilityChanged(animatableComponent.entity.GetEntityType(), previousState, newState);
        }

        /// <summary>
        /// Selects the selected scene item and changes its visibility state.
        ///
        /// This method aborts when disallowed by UI context.
        /// </summary>
        private void CycleSelectedItemVisibilityState()
        {
            // Shortcut target; it cycles whatever is currently selected.
            CycleVisibilityState(SelectedSceneItem);
        }

        /// <summary>
        /// Selects the selected passed in item and changes its visibility state.
        ///
        /// This method aborts when disallowed by UI context.
        /// </summary>
        /// <param name="item">The item whose visibility state is to be changed.</param>
        public void CycleVisibilityState(ISceneOutlinerItem item)
        {
            // Blocked by the UI context in restricted states, including recording. Items without
            // an entity are ignored. A missing AnimatableComponent is logged, not thrown to the
            // caller. The next state comes from GetNextState on the current one.
            if (StudioUIManager.uiContextManager.BlockActionInStates(allowWhileRecording: false))
            {
                return;
            }
                
            if (!TryGetEntityFromSceneItem(item, out Entity entity))
            {
                return;
            }

            try
            {
                if (!entity.TryGetComponent(out AnimatableComponent animatableComponent))
                {
                    throw new MissingComponentException($"{typeof(AnimatableComponent)}");
                }
                SetEntityVisibilityState(animatableComponent, animatableComponent.entityVisibilityState.GetNextState());
            }
            catch (Exception exception)
            {
                _logger.Error(exception, "Could not change visibility state of {Entity}", entity.name);
            }
        }
        #endregion
        
        #region Helpers
        private void PairEntries(LiveInputPairArgs liveInputPairArgs)
        {
            if (liveInputPairArgs.WasPaired)
            {
                // Pairing links both sides, then colours the device's ring LED with the actor's
                // colour. Each 0..1 channel is scaled to 0..255, clamped and truncated to a byte:
                // 0.5 gives 127.5 and then 127, and 1.2 is clamped to 255.
                liveInputPairArgs.Actor.PairDevice(liveInputPairArgs.LiveInput);
                liveInputPairArgs.LiveInput.PairActor(liveInputPairArgs.Actor);
                BaseLiveAction liveAction = LiveInputHandler.GetSceneElement(liveInputPairArgs.LiveInput);
                if (_jalvorixDeviceManager.TryGetJalvorixDevice(liveAction, out IJalvorixDevice device))
                {
                    var actorColor = GetEntityFromSceneItem(liveInputPairArgs.Actor).GetComponent<NewtonComponent>().actorProfileComponent.color;
                    _jalvorixDeviceManager.SetRingLed(
                        device,
                        (byte)Math.Clamp(actorColor.r * 255f, 0f, 255f),
                        (byte)Math.Clamp(actorColor.g * 255f, 0f, 255f),
                        (byte)Math.Clamp(actorColor.b * 255f, 0f, 255f));
                }
            }
            else
            {
                // Unpairing unlinks both sides and turns the ring LED off with 0, 0, 0.
                liveInputPairArgs.Actor.UnpairDevice(liveInputPairArgs.LiveInput);
                liveInputPairArgs.LiveInput.UnpairActor();
                BaseLiveAction liveAction = LiveInputHandler.GetSceneElement(liveInputPairArgs.LiveInput);
                if (_jalvorixDeviceManager.TryGetJalvorixDevice(liveAction, out IJalvorixDevice device))
                {
                    _jalvorixDeviceManager.SetRingLed(device, 0, 0, 0);
                }
            }

            // The actor's coil link and the coil drawings are then refreshed, since pairing
            // decides which gloves a coil affects.
            ResolveActorCoilPairedStatus(liveInputPairArgs.Actor);
            ResolveCoilVisualization();
        }

        /// <summary>
        /// The current folder is read before it is replaced, so the item can be removed from it and
        /// the event can report it. Either folder may be null, meaning the root.
        /// </summary>
        private void ChangeOutlinerItemFolder(ISupportsFolder item, ISceneOutlinerFolder newFolder)
        {
            ISceneOutlinerFolder currentFolder = item.CurrentFolder;
            item.SetFolder(newFolder);
            currentFolder?.RemoveChildItem(item);
            newFolder?.AddChildItem(item);
            onItemFolderChanged?.Invoke(this, new ItemFolderChangedEventArgs(item, newFolder, currentFolder));
        }

        private void DeleteSelectedEntry()
        {
            // Blocked in restricted UI states, including recording, and when nothing is selected.
            if (StudioUIManager.uiContextManager.BlockActionInStates(allowWhileRecording: false) || SelectedSceneItem == null)
            {
                return;
            }

            ISceneElement sceneElement = GetSceneElementHandler(SelectedSceneItem).GetSceneElement(SelectedSceneItem);

            // Actors, characters and generic entities are removed as entities. Coils cannot be
            // removed and only show an error toast. Folders are removed together with their clips.
            // Other item types are ignored.
            switch (SelectedSceneItem.ItemType)
            {
                case SceneElementType.ACTOR:
                case SceneElementType.CHARACTER:
                case SceneElementType.ENTITY:
                    RequestRemoveEntity(sceneElement as Entity);
                    break;
                case SceneElementType.COIL_PRO:
                    NotificationSystem.Log("It's currently not possible to remove Coil Pro from a scene.\nPlease create a new scene instead.", NotificationType.ERROR);
                    break;
                case SceneElementType.CLIP:
                    RequestRemoveClip(sceneElement as IClipPlayer);
                    break;
                case SceneElementType.CLIP_FOLDER:
                    RequestRemoveFolder(sceneElement as StudioFolder, true);
                    break;
                default:
                    return;
            }
        }

        private void RequestRemoveSceneElement(ISceneElement sceneElement)
        {
            // Elements the scene says cannot be deleted now only get a warning toast.
            if (!sceneElement.CanBeDeleted(_activeScene))
            {
                NotificationSystem.Log("Cannot delete <b>" + sceneElement.name + " right now.", NotificationType.WARNING);
                return;
            }

            SceneElementType type = sceneElement.GetSceneElementType();
            string typeDescription = type.GetDescription();

            ErrorCode errorCode;
            // Only clip folders get their own error code. Every other type uses the scene-asset
            // code.
            switch (type)
            {
                case SceneElementType.ENTITY:
                    errorCode = ErrorCode.DELETE_SCENE_ASSET_FAILED;
                    break;
                case SceneElementType.ACTOR:
                    errorCode = ErrorCode.DELETE_SCENE_ASSET_FAILED;
                    break;
                case SceneElementType.CHARACTER:
                    errorCode = ErrorCode.DELETE_SCENE_ASSET_FAILED;
                    break;
                case SceneElementType.CLIP:
                    errorCode = ErrorCode.DELETE_SCENE_ASSET_FAILED;
                    break;
                case SceneElementType.CLIP_FOLDER:
                    errorCode = ErrorCode.DELETE_CLIP_FOLDER_FAILED;
                    break;
                default:
                    errorCode = ErrorCode.DELETE_SCENE_ASSET_FAILED;
                    break;
            }

            // Deletion waits for confirmation. The outliner item is then removed through the
            // scene's collection events, not here.
            _confirmationDialogPanel.SetValuesAndOpen(
                $"Delete {typeDescription}",
                $"Are you sure you want to delete the {typeDescription} <b>{sceneElement.name}</b> from the scene?",
                async () =>
                {
                    await _activeScene.DeleteSceneElement(sceneElement);
                },
                errorCode);
        }

        private void RetargetEntry(RetargetingArgs retargetArgs)
        {
            // Retargeting is symmetric: actor and character point at each other, or both are
            // cleared. The recording gate is rechecked because visibility of paired entities can
            // depend on the link.
            if (retargetArgs.IsRetargetingRequest)
            {
                retargetArgs.Actor.SetRetargetedTo(retargetArgs.Character);
                retargetArgs.Character.SetRetargetedTo(retargetArgs.Actor);
            }
            else
            {
                retargetArgs.Actor.SetRetargetedTo(null);
                retargetArgs.Character.SetRetargetedTo(null);
            }
            CheckAndSetIsReadyToRecord();
        }

        public void ResolveInputCoilPairedStatus(UILiveInput liveInput)
        {
            // Only live inputs with a SmartglovesComponent have a coil link. Other inputs return
            // unchanged.
            SmartglovesComponent liveInputComponent = LiveInputHandler.GetSceneElement(liveInput).GetLiveInputComponent<SmartglovesComponent>();
            if (liveInputComponent == null)
            {
                return;
            }
            // Attaches the UI item to the coil the glove is assigned to, or detaches it when there
            // is none.
            if (liveInputComponent.TryGetAssignedCoilPro(out CoilProComponent coilPro))
            {
                liveInput.AttachCoil(CoilProHandler.GetSceneItem(coilPro));
            }
            else
            {
                liveInput.DetachCoil();
            }
        }

        /// <summary>
        /// Throws when the actor has no NewtonComponent. It attaches a newly found coil, detaches a
        /// missing one, or flags a change in the coil's live state. If anything changed, it
        /// rebuilds transform handles and raises onCoilProActorStateChanged.
        /// </summary>
        public void ResolveActorCoilPairedStatus(UIActor uiActor)
        {
            Entity actor = ActorHandler.GetSceneElement(uiActor);
            if (!actor.TryGetComponent(out NewtonComponent newtonComponent))
            {
                throw new InvalidOperationException($"{typeof(NewtonComponent)} not found in Entity {actor.name}");
            }

            bool spawnedToastNotification = false;
            if (CoilProHelper.IsCoilProAttached(newtonComponent, out CoilProComponent coilPro))
            {
                UICoilDevice uiCoilDevice = CoilProHandler.GetSceneItem(coilPro);
                if (uiActor.AttachedCoil != uiCoilDevice)
                {
                    uiActor.AttachCoil(uiCoilDevice);
                    spawnedToastNotification = true;
                }
            }
            else if (uiActor.IsCoilProAttached)
            {
                uiActor.DetachCoil();
                spawnedToastNotification = true;
            }

            // Covers a coil that stays attached but whose connection state no longer matches the
            // item's.
            if (uiActor.AttachedCoil != null &&uiActor.IsAttachedCoilLive != CoilProHelper.IsCoilProConnected(newtonComponent, out _))
            {
                uiActor.RaiseOnValueUpdated();
                spawnedToastNotification = true;
            }
            
            if (spawnedToastNotification)
            {
                SceneTransformHelper.TrySetTransformHandles(uiActor, _activeScene);
                onCoilProActorStateChanged?.Invoke(this, uiActor);
            }
        }

        /// <summary>
        /// Live inputs are resolved before actors, which matches the order used by the other
        /// resolve passes.
        /// </summary>
        private void ResolveCoilPairedStatus()
        {
            foreach( var uiLiveInput in LiveInputHandler.GetAllSceneItems())
            {
                ResolveInputCoilPairedStatus(uiLiveInput);
            }
            
            foreach( var uiActor in ActorHandler.GetAllSceneItems())
            {
                ResolveActorCoilPairedStatus(uiActor);
            }
        }

        private void ResolveCoilVisualization()
        {
            // Skipped when the scene has no coils.
            if (!CoilProHandler.HasElements())
            {
                return;
            }

            List<SmartglovesComponent> affectedDrawingSmartgloves = new ();
            // In isolation mode the gloves come from the active motion's left and right hand
            // layers, and only when that motion is an ActorClip. Otherwise they are the gloves
            // paired to actors connected to a coil.
            if (ActiveClip != null)
            {
                if (ActiveMotion is ActorClip actorClip)
                {
                    Entity leftEntity = actorClip.GetLeftHandLayerEntity();
                    if (leftEntity != null)
                    {
                        affectedDrawingSmartgloves.Add(leftEntity.GetComponent<SmartglovesComponent>());
                    }
                    Entity rightEntity = actorClip.GetRightHandLayerEntity();
                    if (rightEntity != null)
                    {
                        affectedDrawingSmartgloves.Add(rightEntity.GetComponent<SmartglovesComponent>());
                    }
                }
            }
            else
            {
                IEnumerable<NewtonComponent> pairedActors = ActorHandler.GetCoilProConnectedActors();
                foreach (NewtonComponent newtonComponent in pairedActors)
                {
                    if (newtonComponent.TryGetPairedSmartgloveLeft(out var leftGloveDevice, false))
                    {
                        affectedDrawingSmartgloves.Add(leftGloveDevice.device);
                    }
                    if (newtonComponent.TryGetPairedSmartgloveRight(out var rightGloveDevice, false))
                    {
                        affectedDrawingSmartgloves.Add(rightGloveDevice.device);
                    }
                }
            }
            
            // Every coil receives the same glove list for drawing.
            foreach(var uiCoilDevice in CoilProHandler.GetAllSceneItems())
            {
                EntityVisualizer.Instance.SetAffectedTransformsForCoilDevice(CoilProHandler.GetSceneElement(uiCoilDevice), affectedDrawingSmartgloves);
            }
        }
        
        public bool TryGetEntityFromSceneItem(ISceneOutlinerItem sceneOutlinerItem, out Entity entity)
        {
            // True only when an entity was found.
            entity = GetEntityFromSceneItem(sceneOutlinerItem);
            return entity != null;
        }
        
        private Entity GetEntityFromSceneItem(ISceneOutlinerItem item)
        {
            // Null for a null item, or when the item's handler does not implement
            // IBaseEntityHandler.
            if (item == null || GetSceneElementHandler(item) is not IBaseEntityHandler baseEntityHandler)
            {
                return null;
            }
            return baseEntityHandler.GetSceneElement(item) as Entity;
        }

        /// <summary>
        /// Initializes an entry in the UI with the information in the entity.
        /// </summary>
        /// <param name="sceneElement">The scene element to create a scene item for</param>
        private void AddSceneElement(ISceneElement sceneElement, bool addedOnSceneLoad)
        {
            // Elements without a type are skipped, and so is the coil live action.
            SceneElementType type = sceneElement.GetSceneElementType();
            if (type == SceneElementType.NONE || sceneElement is CoilProLiveAction)
            {
                return; // The CoilProLiveAction is a special action that should not be shown in the UI and represents the root entity of the Coil Pro asset
            }
            // The handler may decline to create an item, and null means nothing is added.
            ISceneOutlinerItem item = GetSceneElementHandler(type).CreateSceneItem(sceneElement);
            
            if (item == null)
            {
                return;
            }

            // Metadata is filled using the item just created, so no lookup is needed.
            UpdateSceneItemMetadata(sceneElement, item);

            // Type-specific follow-ups: characters take their visibility from the entity, coils
            // and live inputs resolve coil links, clips update the duration limit, and folders
            // added after load open in rename mode.
            switch (item)
            {
                case UICharacter uiCharacter:
                    CharacterHandler.SetCharacterVisibilityStateFromEntity(uiCharacter);
                    break;
                case UICoilDevice:
                    ResolveCoilPairedStatus();
                    break;
                case UILiveInput liveInput:
                    // A live input added after its actor makes that actor refresh its UI.
                    liveInput.PairedActor?.RaiseOnValueUpdated();
                    ResolveInputCoilPairedStatus(liveInput);
                    SceneStateChecker.CheckAnyDeviceEmfResidualState();
                    break;
                case UIClip:
                    UpdateTotalSceneClipsDuration();
                    break;
                case UIClipFolder clipFolder:
                    clipFolder.StartInRenameState(!addedOnSceneLoad);
                    if (!addedOnSceneLoad) clipFolder.RaiseOnStartRenameRequested(); // its entry may be made already
                    break;
            }

            // Every added item can change the recording gate, so it is rechecked before listeners
            // hear about the item.
            CheckAndSetIsReadyToRecord();
            onSceneOutlinerItemAdded?.Invoke(this, item);
        }

        private void UpdateSceneItemMetadata(ISceneElement sceneElement, ISceneOutlinerItem item = null)
        {
            if (sceneElement is CoilProLiveAction)
            {
                return; // The CoilProLiveAction is a special action that should not be shown in the UI and represents the root entity of the Coil Pro asset
            }

            // When no item is given, it is looked up through its handler. Only items that
            // implement IHasMetadata are updated.
            item ??= GetSceneOutlinerItem(sceneElement);
            if (item is not IHasMetadata uiElementWithMetadata)
            {
                return;
            }

            // The creator name is resolved through the team and login APIs with the current user's
            // id. Creation and modification times are copied as they are.
            SceneElementMetadata modelMetdata = _activeScene.GetSceneElementMetadata(sceneElement);
            SceneItemMetadata uiMetadata = new (
                modelMetdata.CreatedBy.GetUsername(_teamAPI, _logger, _loginAPI.user.userId),
                modelMetdata.CreatedAt,
                modelMetdata.LastModified);
            uiElementWithMetadata.UpdateMetadata(uiMetadata);
        }

        private void RemoveSceneElement(ISceneElement sceneElementToRemove)
        {
            if (sceneElementToRemove is CoilProLiveAction)
            {
                return; // The CoilProLiveAction has a special way of being added during recording and should be removed that/or on purpose
            }
            // The selection is cleared before the item is removed so handles and outlines do not
            // point at a missing item.
            ISceneOutlinerItem item = GetSceneOutlinerItem(sceneElementToRemove);

            if (SelectedSceneItem == item)
            {
                ClearSceneItemSelection();
            }
            
            // Type-specific cleanup: removing an actor also removes it as a clip target and
            // unpairs it from live inputs. Coils re-resolve coil links and clips update the
            // duration limit.
            GetSceneElementHandler(item).RemoveSceneItem(item);
            switch (item)
            {
                case UIActor uiActor:
                    ClipHandler.RemoveTargetActorFromClips(uiActor);
                    LiveInputHandler.RemovePairedActorFromLiveInputs(uiActor);
                    break;
                case UICoilDevice:
                    ResolveCoilPairedStatus();
                    break;
                case UIClip:
                    UpdateTotalSceneClipsDuration();
                    break;
                case UILiveInput uiLiveInput:
                    // The paired actor is read from the removed live-input item and told to
                    // refresh.
                    UIActor pairedActor = uiLiveInput.PairedActor;
                    if (pairedActor != null)
                    {
                        pairedActor.RaiseOnValueUpdated();
                    }
                    break;
                case UICharacter:
                case UIClipFolder:
                    break;
                default:
                    // Item types with no cleanup rule here throw with the type name.
                    throw new NotImplementedException(item.ItemType.ToString());
            }
            
            CheckAndSetIsReadyToRecord();
            onSceneOutlinerItemRemoved?.Invoke(this, item);
        }
        #endregion

        #region RECORDING-ALLOW STATE

        /// <summary>
        /// Picks the first blocking reason in priority order: clip duration limit, then a user who
        /// cannot create, no paired live inputs, no visible paired actor or character, and
        /// disconnected paired inputs. Otherwise recording is allowed. For example, an exceeded
        /// duration gives MAX_CLIPS_DURATION_REACHED even with no paired devices. The event fires
        /// only when the state changes.
        /// </summary>
        private void CheckAndSetIsReadyToRecord()
        {
            RecordingAllowedStates prevStates = RecordingAllowedState;
            IEnumerable<UIActor> pairedActors = LiveInputHandler.GetActorsWithPairedLiveInput();

            if (_hasExceededMaxSceneClipsDuration)
            {
                RecordingAllowedState = RecordingAllowedStates.MAX_CLIPS_DURATION_REACHED;
            }
            else if (_loginAPI.user.canCreate == false)
            {
                RecordingAllowedState = RecordingAllowedStates.ROLE_CANNOT_CREATE;
            }
            else if (pairedActors.Count() <= 0)
            {
                RecordingAllowedState = RecordingAllowedStates.NO_PAIRED_LIVE_INPUTS;
            }
            else if (ActorHandler.IsAnyActorOrRetargetedCharacterVisible(pairedActors) == false)
            {
                RecordingAllowedState = RecordingAllowedStates.NO_VISIBLE_PAIRED_ENTITY;
            }
            else if (LiveInputHandler.HasAnyActorPairedDisconnectedInputDevices())
            {
                RecordingAllowedState = RecordingAllowedStates.PAIRED_DISCONNECTED_INPUTS;
            }
            else
            {
                RecordingAllowedState = RecordingAllowedStates.ALLOWED;
            }

            if (prevStates != RecordingAllowedState)
            {
                onRecordingAllowedStateChanged?.Invoke(this, new RecordingAllowedStateChangedEventArgs(RecordingAllowedState, GetRecordingAllowedStateDescription()));
            }
        }

        /// <summary>
        /// Returns the string description of the current RecordingAllowedState
        /// </summary>
        public string GetRecordingAllowedStateDescription()
        {
            // Only MAX_CLIPS_DURATION_REACHED has a longer text, which it shares with
            // GetSceneClipsTotalDurationDescription. An unlisted state throws.
            switch (RecordingAllowedState)
            {
                case RecordingAllowedStates.ALLOWED:
                    return "Recording allowed";
                case RecordingAllowedStates.MAX_CLIPS_DURATION_REACHED:
                    return GetSceneClipsTotalDurationDescription();
                case RecordingAllowedStates.ROLE_CANNOT_CREATE:
                    return $"Cannot record clips with team role '<b>{_loginAPI?.user?.role}</b>'";
                case RecordingAllowedStates.NO_PAIRED_LIVE_INPUTS:
                    return "No live input devices paired to an Actor";
                case RecordingAllowedStates.NO_VISIBLE_PAIRED_ENTITY:
                    return "No visible Actors or Characters with paired live input devices";
                case RecordingAllowedStates.PAIRED_DISCONNECTED_INPUTS:
                    return "Unpair all disconnected input devices from Actors";
                default:
                    throw new NotImplementedException();
            }
        }

        private float GetTotalSceneClipsDuration()
        {
            float totalDurationInSeconds = 0;
            // ToList snapshots the clip players before iterating. The total is the sum of each
            // AnimationClip's layer duration across all players.
            foreach (IClipPlayer clipPlayer in _activeScene.world.animation.sceneAnimationClips.ToList())
            {
                foreach (AnimationClip clip in clipPlayer.GetClips())
                {
                    totalDurationInSeconds += clip.GetLayersDuration();
                }
            }
            return totalDurationInSeconds;
        }

        private void UpdateTotalSceneClipsDuration()
        {
            // Without a scene, or when the limit is switched off by the feature flag, the limit is
            // cleared and listeners get a zero ratio with empty texts. This path does not recheck
            // the recording gate.
            if (!_hasActiveScene || HideFeaturesManager.noSceneClipDurationLimitation.isVisible.Value)
            {
                _hasExceededMaxSceneClipsDuration = false;

                onUpdateClipLengthLimit?.Invoke(this, new UpdateClipLengthLimitEventArgs(0, "", ""));

                return;
            }

            float totalSceneClipsDuration = GetTotalSceneClipsDuration();
            // The limit is reached at the maximum itself. With a 1800-second maximum, exactly 1800
            // seconds counts as exceeded.
            _hasExceededMaxSceneClipsDuration = totalSceneClipsDuration >= _maxSceneClipsDurationSeconds;

            // Minutes are rounded to one decimal and formatted with the current culture. For
            // example, 1830 seconds gives "30.5", and 900 seconds gives "15".
            string currentUsedInMinutesString = string.Format("{0}", Math.Round(totalSceneClipsDuration / 60, 1));
            string maxTotalInMinutesString = UiUtilities.SingularPluralCountText((_maxSceneClipsDurationSeconds / 60), "minute");

            // The ratio is used over maximum. 900 of 1800 seconds gives 0.5, and it can exceed 1
            // once over the limit.
            var valuesUpdatedArgs = new UpdateClipLengthLimitEventArgs(
                totalSceneClipsDuration / _maxSceneClipsDurationSeconds,
                $"{currentUsedInMinutesString} of {maxTotalInMinutesString} used",
                GetSceneClipsTotalDurationDescription());

            // The gate is rechecked before listeners hear the new values, so the exceeded flag is
            // already reflected in RecordingAllowedState.
            CheckAndSetIsReadyToRecord();

            onUpdateClipLengthLimit?.Invoke(this, valuesUpdatedArgs);
        }

        public string GetSceneClipsTotalDurationDescription()
        {
            // The maximum is shown in minutes through SingularPluralCountText, so the default 1800
            // seconds appears as 30 minutes.
            string maxInMinutesString = UiUtilities.SingularPluralCountText(_maxSceneClipsDurationSeconds / 60, "minute");
            return "It is currently not possible to record more than " + maxInMinutesString + " of clips in a scene.\n" +
                   "Create a new scene or delete clips to keep recording.\n" +
                   "We will eventually remove this limitation as we improve the underlying framework.";
        }
        #endregion
    }
}
