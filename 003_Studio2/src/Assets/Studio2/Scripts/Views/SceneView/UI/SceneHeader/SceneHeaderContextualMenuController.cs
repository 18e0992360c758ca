/*
 * Keeps the scene header's button states (calibrate, camera follow, visibility, edit actor, live
 * input pairing and retargeting) in line with the current scene selection, and builds the three
 * left-click context menus when they open. Awake subscribes to UI context flags, ScenePresenter
 * events, context menu open and close events and scene load events; OnDestroy removes the same
 * handlers. Almost every event ends in UpdateFromCurrentSceneSelection, which resets all flags and
 * then sets them again from the selected entity or actor. Keyboard shortcuts are registered per
 * scene for calibrate-all, and per selection for camera follow and selected-actor calibration.
 * Observers read the public properties after RaiseOnValueChanged.
 */
using Assets.Studio2.Scripts.Views.SceneView;
using Assets.Studio2.Scripts.Views.SceneView.SceneOutlinerContextMenuBuilders;
using Entities;
using Entities.Animation;
using Entities.Components;
using Entities.Components.Animation;
using Entities.Components.LiveInput;
using Entities.Helper;
using Entities.Persistence.IWorld;
using DeviceLibrary;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers.ShortcutsManager;
using Studio2.Scripts.Models.Sources.ContextMenu;
using Studio2.Scripts.Utilities;
using Studio2.Scripts.Views.ContextMenuView;
using StudioRuntimes;
using StudioRuntimes.Managers;
using StudioRuntimes.Utilities;
using System;
using System.Collections.Generic;
using DeviceLibrary.Helpers;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.Models.DataClasses;
using UnityEngine;
using static StudioUIManager;

namespace Studio2.Scripts.Views.SceneView.UI.SceneHeader
{
    public class SceneHeaderContextualMenuController : SerializedPropertyBase
    {
        /// <summary>
        /// These action names are the keys used to subscribe and unsubscribe keyboard shortcuts,
        /// and are also the values returned by CalibrateButtonTooltipKeyboardShortcut.
        /// </summary>
        private const string CALIBRATE_ALL_ACTION_NAME = "calibrate-all";
        private const string CALIBRATE_SELECTED_NEWTON_ACTION_NAME = "calibrate-selected-newton";

        [Header("References")]
        [SerializeField] private LeftClickContextMenu _liveInputPairingContextMenu;
        [SerializeField] private LeftClickContextMenu _retargetingContextMenu;
        [SerializeField] private LeftClickContextMenu _visibilityContextMenu;
        /// <summary>
        /// Set only by the selection-changed event and cleared on scene unload, so it can lag
        /// behind ScenePresenter's own selection until that event arrives.
        /// </summary>
        private ISceneOutlinerItem _selectedSceneItem;
        /// <summary>
        /// The item most recently passed in a camera-follow request; it is compared by reference
        /// with the selection to decide IsCameraFollowActive.
        /// </summary>
        private ISceneOutlinerItem _currentCameraFollowItem;
        /// <summary>
        /// Null between a scene unload and the next load; the menu builders and the pairing queries
        /// read its world, so opening the pairing or retargeting menu with no scene throws.
        /// </summary>
        private IStudioScene _activeScene;

        [StudioInject(StudioInjectionKey.IStudioSceneManager)]
        private readonly ISceneManager _sceneManager;

        [StudioInject(StudioInjectionKey.IInputPairingManager)]
        private readonly IInputPairingManager _inputPairingManager;

        /// <summary>
        /// Both flags are cached copies of the UI context values, updated by their change handlers
        /// before each refresh.
        /// </summary>
        private bool _isInIsolationMode;
        private bool _isRecording;

        /// <summary>
        /// Fetched from StudioRuntimeUnity on every access, not stored.
        /// </summary>
        private ShortcutsManager _shortcutsManager => StudioRuntimeUnity.shortcutsManager;

        #region - Properties -

        /// <summary>
        /// True when any one of the six button visibility flags is set; enabled or panel-open flags
        /// play no part.
        /// </summary>
        public bool IsContextualMenuVisible =>
            IsCalibrateButtonVisible ||
            IsCameraFollowVisible ||
            IsVisibilityButtonVisible ||
            IsEditActorButtonVisible ||
            IsPairingButtonVisible ||
            IsRetargetingButtonVisible;

        // Calibrate
        public bool IsCalibrateButtonVisible { get; private set; }
        public bool IsCalibrateButtonEnabled { get; private set; }
        /// <summary>
        /// Comes from the actor's IsAttachedCoilLive and switches the calibrate button between
        /// calibrating all actors and calibrating the selected one, for its icon, tooltip and
        /// shortcut name.
        /// </summary>
        public bool IsCoilCalibrationAvailable { get; private set; }
        public bool IsCalibrationInProgress { get; private set; }
        /// <summary>
        /// For example, with a live attached coil this gives "calibrate-all", otherwise
        /// "calibrate-selected-newton".
        /// </summary>
        public string CalibrateButtonTooltipKeyboardShortcut =>
            IsCoilCalibrationAvailable ? CALIBRATE_ALL_ACTION_NAME : CALIBRATE_SELECTED_NEWTON_ACTION_NAME;
        /// <summary>
        /// Indexes the configured calibration icon table with ALL_ACTORS or SELECTED_ACTOR by the
        /// same coil check as the shortcut name.
        /// </summary>
        public Sprite CalibrationButtonIcon =>
            StudioIconManager.Config.calibrationIcons[
                IsCoilCalibrationAvailable ? CalibrationTypes.ALL_ACTORS : CalibrationTypes.SELECTED_ACTOR];

        // CameraFollow
        public bool IsCameraFollowVisible { get; private set; }
        /// <summary>
        /// Only set inside the humanoid branch of the refresh, so it is false for any selection
        /// without a HumanoidComponent.
        /// </summary>
        public bool IsCameraFollowActive { get; private set; }

        // Visibility
        public bool IsVisibilityButtonVisible { get; private set; }
        /// <summary>
        /// The panel-open flags are set by the menu open and close handlers, and
        /// ClearSelectedItemValues resets them to false on every refresh.
        /// </summary>
        public bool IsVisibilityPanelOpen { get; private set; }

        // EditActor
        public bool IsEditActorButtonVisible { get; private set; }
        public bool IsEditActorButtonEnabled { get; private set; }
        public bool IsEditActorPanelOpen { get; private set; }

        // LiveInputPairing
        public bool IsPairingButtonVisible { get; private set; }
        public bool IsPairingButtonEnabled { get; private set; }
        public bool IsPairingPanelOpen { get; private set; }

        // Retargeting
        public bool IsRetargetingButtonVisible { get; private set; }
        public bool IsRetargetingButtonEnabled { get; private set; }
        public bool IsRetargetingPanelOpen { get; private set; }

        /// <summary>
        /// Null when nothing is selected.
        /// </summary>
        public string SelectedEntityName => _selectedSceneItem?.Name;
        /// <summary>
        /// The three tooltip texts are null whenever their buttons are hidden, because the refresh
        /// clears them before filling them in.
        /// </summary>
        public string CalibrateButtonTooltipText { get; private set; }
        public string PairingButtonTooltipText { get; private set; }
        public string RetargetingButtonTooltipText { get; private set; }

        #endregion

        #region - Unity Lifecycle -

        protected override void Awake()
        {
            // base.Awake runs first, before any handler touches uiContextManager.
            base.Awake();

            // Calibration
            uiContextManager.isCalibrationInProgress.onValueChanged += IsCalibrationInProgress_onValueChanged;

            // EditPanel
            uiContextManager.isActorProfileEditActive.onValueChanged += IsActorProfileEditActive_onValueChanged;

            // Recording
            uiContextManager.IsRecording.onValueChanged += IsRecording_onValueChanged;

            // IsInClipIsolationMode
            uiContextManager.IsInClipIsolationMode.onValueChanged += IsInClipIsolationMode_onValueChanged;

            // SceneOutliner
            ScenePresenter instance = ScenePresenter.instance;
            // Every ScenePresenter event below leads to a refresh, either directly or through the
            // main thread queue.
            instance.onSceneOutlinerItemAdded += ScenePresenter_onSceneOutlinerItemAdded;
            instance.onSceneOutlinerItemRemoved += ScenePresenter_onSceneOutlinerItemRemoved;
            instance.onSelectedSceneItemChanged += ScenePresenter_onSelectedSceneItemChanged;
            instance.onInputDeviceStateChanged += ScenePresenter_onInputDeviceStateChanged;
            instance.onActorPairingChanged += ScenePresenter_onActorPairingChanged;
            instance.onCoilProActorStateChanged += ScenePresenter_onCoilProActorStateChanged;
            instance.onActorRetargetingChanged += ScenePresenter_onActorRetargetingChanged;
            instance.onRequestCameraFollow += ScenePresenter_onRequestCameraFollow;

            // ContextMenus
            _visibilityContextMenu.onContextMenuOpen += VisibilityContextMenu_onContextMenuOpen;
            _visibilityContextMenu.onContextMenuClosed += VisibilityContextMenu_onContextMenuClosed;

            _retargetingContextMenu.onContextMenuOpen += RetargetingContextMenu_onContextMenuOpen;
            _retargetingContextMenu.onContextMenuClosed += RetargetingContextMenu_onContextMenuClosed;

            _liveInputPairingContextMenu.onContextMenuOpen += LiveInputPairingContextMenu_onContextMenuOpen;
            _liveInputPairingContextMenu.onContextMenuClosed += LiveInputPairingContextMenu_onContextMenuClosed;

            // SceneManager
            _sceneManager.onSceneLoaded += SceneManager_onSceneLoaded;
            _sceneManager.onSceneUnloaded += SceneManager_onSceneUnloaded;
        }

        /// <summary>
        /// Removes exactly the handlers added in Awake, keeping both lists in the same order; any
        /// new subscription needs a matching removal here.
        /// </summary>
        private void OnDestroy()
        {
            // Calibration
            uiContextManager.isCalibrationInProgress.onValueChanged -= IsCalibrationInProgress_onValueChanged;

            // EditPanel
            uiContextManager.isActorProfileEditActive.onValueChanged -= IsActorProfileEditActive_onValueChanged;

            // Recording
            uiContextManager.IsRecording.onValueChanged -= IsRecording_onValueChanged;

            // IsInClipIsolationMode
            uiContextManager.IsInClipIsolationMode.onValueChanged -= IsInClipIsolationMode_onValueChanged;

            // SceneOutliner
            ScenePresenter instance = ScenePresenter.instance;
            instance.onSceneOutlinerItemAdded -= ScenePresenter_onSceneOutlinerItemAdded;
            instance.onSceneOutlinerItemRemoved -= ScenePresenter_onSceneOutlinerItemRemoved;
            instance.onSelectedSceneItemChanged -= ScenePresenter_onSelectedSceneItemChanged;
            instance.onInputDeviceStateChanged -= ScenePresenter_onInputDeviceStateChanged;
            instance.onActorPairingChanged -= ScenePresenter_onActorPairingChanged;
            instance.onCoilProActorStateChanged -= ScenePresenter_onCoilProActorStateChanged;
            instance.onActorRetargetingChanged -= ScenePresenter_onActorRetargetingChanged;
            instance.onRequestCameraFollow -= ScenePresenter_onRequestCameraFollow;

            // ContextMenus
            _visibilityContextMenu.onContextMenuOpen -= VisibilityContextMenu_onContextMenuOpen;
            _visibilityContextMenu.onContextMenuClosed -= VisibilityContextMenu_onContextMenuClosed;

            _retargetingContextMenu.onContextMenuOpen -= RetargetingContextMenu_onContextMenuOpen;
            _retargetingContextMenu.onContextMenuClosed -= RetargetingContextMenu_onContextMenuClosed;

            _liveInputPairingContextMenu.onContextMenuOpen -= LiveInputPairingContextMenu_onContextMenuOpen;
            _liveInputPairingContextMenu.onContextMenuClosed -= LiveInputPairingContextMenu_onContextMenuClosed;

            _sceneManager.onSceneLoaded -= SceneManager_onSceneLoaded;
            _sceneManager.onSceneUnloaded -= SceneManager_onSceneUnloaded;
        }
        
        #endregion - Unity Lifecycle -
        
        #region - Scene Manager -
        
        /// <summary>
        /// Stores the scene first, because the refresh and the later menu handlers read its world.
        /// </summary>
        private void SceneManager_onSceneLoaded(object sender, IStudioScene studioScene)
        {
            _activeScene = studioScene;

            // The calibrate-all shortcut stays registered for the whole life of a loaded scene,
            // independent of what is selected.
            _shortcutsManager.SubscribeToKeyboardShortcut(CALIBRATE_ALL_ACTION_NAME, CalibrateAll);

            // Force an update so that the current state is up to date with the selected item.
            UpdateFromCurrentSceneSelection();
        }

        /// <summary>
        /// Drops the per-scene shortcut and forgets the scene, selection and follow target, then
        /// resets every button flag.
        /// </summary>
        private void SceneManager_onSceneUnloaded(object sender, string e)
        {
            _shortcutsManager.UnsubscribeFromKeyboardShortcut(CALIBRATE_ALL_ACTION_NAME, CalibrateAll);

            _activeScene = null;
            _selectedSceneItem = null;
            _currentCameraFollowItem = null;
            ClearSelectedItemValues();
        }
        
        #endregion - Scene Manager -
        
        #region - Events -
        
        /// <summary>
        /// These handlers queue the refresh through AsyncThread.RunOnMainThread and do not run it
        /// inline; the selection and camera-follow handlers refresh directly.
        /// </summary>
        private void ScenePresenter_onActorRetargetingChanged(object sender, ActorRetargetingChangedEventArgs e) => AsyncThread.RunOnMainThread(() => { UpdateFromCurrentSceneSelection(); });
        private void ScenePresenter_onSceneOutlinerItemRemoved(object sender, ISceneOutlinerItem e) => AsyncThread.RunOnMainThread(() => { UpdateFromCurrentSceneSelection(); });
        private void ScenePresenter_onSceneOutlinerItemAdded(object sender, ISceneOutlinerItem e) => AsyncThread.RunOnMainThread(() => { UpdateFromCurrentSceneSelection(); });

        /// <summary>
        /// Swaps the per-selection shortcuts: both are unsubscribed from the old item, whatever it
        /// was, and resubscribed only where the new item qualifies.
        /// </summary>
        private void ScenePresenter_onSelectedSceneItemChanged(object sender, SelectedSceneItemChangedEventArgs e)
        {
            // Handle keyboard shortcut subscription
            if (_selectedSceneItem != null)
            {
                _shortcutsManager.UnsubscribeFromKeyboardShortcut(CALIBRATE_SELECTED_NEWTON_ACTION_NAME, CalibrateSelectedActor);
                // The camera-follow shortcut uses this literal action name, not a constant.
                _shortcutsManager.UnsubscribeFromKeyboardShortcut("follow-with-camera", ToggleCameraFollow);
            }

            _selectedSceneItem = e.NewSelectedItem;

            if (_selectedSceneItem != null)
            {
                // Any item of type IHasCameraFollow gets the follow shortcut, even if it is not an
                // actor.
                if (_selectedSceneItem is IHasCameraFollow)
                {
                    _shortcutsManager.SubscribeToKeyboardShortcut("follow-with-camera", ToggleCameraFollow);
                }
                // Selected-actor calibration is bound only for items whose ItemType is Actor.
                if (_selectedSceneItem.ItemType == SceneElementType.Actor)
                {
                    _shortcutsManager.SubscribeToKeyboardShortcut(CALIBRATE_SELECTED_NEWTON_ACTION_NAME, CalibrateSelectedActor);
                }
            }

            // Update the UI
            UpdateFromCurrentSceneSelection();
        }

        /// <summary>
        /// Only the panel flag changes here, without a full refresh, so the other button states
        /// stay as they were.
        /// </summary>
        private void IsActorProfileEditActive_onValueChanged(object sender, bool isActorProfileEditActive)
        {
            IsEditActorPanelOpen = isActorProfileEditActive;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Stores the flag and refreshes; the refresh itself leaves IsCalibrationInProgress alone,
        /// so the value survives ClearSelectedItemValues.
        /// </summary>
        private void IsCalibrationInProgress_onValueChanged(object sender, bool isCalibrationInProgress)
        {
            IsCalibrationInProgress = isCalibrationInProgress;
            UpdateFromCurrentSceneSelection();
        }

        private void IsInClipIsolationMode_onValueChanged(object sender, bool inIsolationMode)
        {
            _isInIsolationMode = inIsolationMode;
            UpdateFromCurrentSceneSelection();
        }

        private void IsRecording_onValueChanged(object sender, bool isRecording)
        {
            _isRecording = isRecording;
            UpdateFromCurrentSceneSelection();
        }

        private void ScenePresenter_onInputDeviceStateChanged(object sender, UIInputDeviceBase e) => AsyncThread.RunOnMainThread(() => { UpdateFromCurrentSceneSelection(); });
        private void ScenePresenter_onActorPairingChanged(object sender, LiveInputPairArgs e) => AsyncThread.RunOnMainThread(() => { UpdateFromCurrentSceneSelection(); });
        private void ScenePresenter_onCoilProActorStateChanged(object sender, UIActor e) => AsyncThread.RunOnMainThread(() => { UpdateFromCurrentSceneSelection(); });

        /// <summary>
        /// The follow target is taken from the request, so IsCameraFollowActive becomes true when
        /// it equals the current selection after the refresh.
        /// </summary>
        private void ScenePresenter_onRequestCameraFollow(object sender, RequestCameraFollowArgs e)
        {
            _currentCameraFollowItem = e.SceneItemToFollow;
            UpdateFromCurrentSceneSelection();
        }
        
        #endregion - Events -

        #region - Visibility Context Menu -

        /// <summary>
        /// Builds the visibility menu fresh on each open from the active scene and the selected
        /// entity; the menu's own OpenContextMenu is passed in for its items.
        /// </summary>
        private void VisibilityContextMenu_onContextMenuOpen(object sender, EventArgs e)
        {
            if (!ScenePresenter.instance.TryGetSelectedEntity(out Entity selectedEntity))
            {
                // Opening with no selected entity throws here, before any menu items are added or
                // the panel flag is set.
                throw new NullReferenceException("Could not find any selected entity");
            }

            SceneHeaderVisibilityMenuBuilder contextMenuBuilder = new SceneHeaderVisibilityMenuBuilder(_activeScene, selectedEntity);
            _visibilityContextMenu.AddMenuItems(contextMenuBuilder.GetContextMenuItems(_visibilityContextMenu.OpenContextMenu));

            IsVisibilityPanelOpen = true;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Clearing the entries on close is what lets the next open rebuild the list without
        /// duplicates.
        /// </summary>
        private void VisibilityContextMenu_onContextMenuClosed(object sender, EventArgs e)
        {
            _visibilityContextMenu.ClearMenuEntries();

            IsVisibilityPanelOpen = false;
            RaiseOnValueChanged();
        }

        #endregion - Visibility Context Menu -

        #region - LiveInput Context Menu -

        /// <summary>
        /// Rebuilds the pairing menu on every open: one group of device entries per pairable input
        /// type, then an unpair-all entry when needed.
        /// </summary>
        private void LiveInputPairingContextMenu_onContextMenuOpen(object sender, EventArgs e)
        {
            if (_activeScene == null)
            {
                throw new NullReferenceException(nameof(_activeScene));
            }

            // Both a scene and a selected actor are required; either missing throws before any
            // items are added.
            if (!ScenePresenter.instance.TryGetSelectedActor(out UIActor actor, out Entity entity, out NewtonComponent selectedNewton, out IActorClip selectedClip))
            {
                throw new NullReferenceException("Could not find any selected Actor");
            }

            // Gathers the devices already paired to the selected actor in this order: body
            // capture, left glove, right glove, face capture.
            List<BaseLiveInputComponent> pairedDevices = new List<BaseLiveInputComponent>();

            if (selectedNewton.TryGetPairedBodyCapture(out PairedSensorhubDevice<BaseLiveInputComponent> pairedBodyCapture))
            {
                pairedDevices.Add(pairedBodyCapture.device);
            }

            if (selectedNewton.TryGetPairedSmartgloveLeft(out PairedSensorhubDevice<SmartglovesComponent> pairedSmartgloveLeft))
            {
                pairedDevices.Add(pairedSmartgloveLeft.device);
            }

            if (selectedNewton.TryGetPairedSmartgloveRight(out PairedSensorhubDevice<SmartglovesComponent> pairedSmartgloveRight))
            {
                pairedDevices.Add(pairedSmartgloveRight.device);
            }

            if (selectedNewton.TryGetPairedFaceCapture(out PairedSensorhubDevice<FaceCaptureComponent> pairedFaceCapture))
            {
                pairedDevices.Add(pairedFaceCapture.device);
            }

            // Add context menu items for all devices that can be paired.
            foreach (InputDeviceTypes inputDeviceType in System.Linq.Enumerable.Distinct(Enum.GetValues<InputDeviceTypes>()))
            {
                // Distinct removes repeated values that Enum.GetValues can return when enum
                // members share a value, so no device type is listed twice; only types passing
                // CanPairToActor get entries.
                if (inputDeviceType.CanPairToActor())
                {
                    AddLiveInputPairingElements(inputDeviceType, pairedDevices, selectedNewton);
                }
            }

            // Adding a separator and option to unpair all devices if more than one device is paired.
            if (pairedDevices.Count > 1)
            {
                // For example, with a body capture and a left glove paired, the count is 2, so a
                // divider and "Unpair all devices" are added; with one paired device they are not.
                _liveInputPairingContextMenu.AddDividerLine();
                _liveInputPairingContextMenu.AddMenuItem(new ContextMenuItem(
                    "Unpair all devices",
                    () =>
                    {
                        ScenePresenter.instance.UnpairAllInputDevicesFromActor(selectedNewton);
                    },
                    true,
                    null,
                    null,
                    true,
                    false,
                    false,
                    postActionCallback: _liveInputPairingContextMenu.OpenContextMenu));
            }

            // The panel flag is set only after all entries have been added successfully.
            IsPairingPanelOpen = true;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Lists every device of one type that can be paired or is already paired, as entries that
        /// pair on click or unpair on click.
        /// </summary>
        private void AddLiveInputPairingElements(InputDeviceTypes inputDeviceType, List<BaseLiveInputComponent> pairedDevices, NewtonComponent newtonComponent)
        {
            List<IContextMenuItem> contextMenuItems = new List<IContextMenuItem>();

            // Pairable devices are keyed by name in a SortedDictionary, so the entries appear in
            // name order.
            SortedDictionary<string, BaseLiveInputComponent> pairableDevices = _inputPairingManager.GetPairableDevicesOfType(inputDeviceType, _activeScene.world);

            // Add paired devices of the current type, to the list of pairable devices
            foreach (BaseLiveInputComponent liveInputComponent in pairedDevices)
            {
                // Paired devices of other types are skipped.
                if (liveInputComponent.GetInputDeviceType() != inputDeviceType) continue;

                // TryAdd keeps an existing entry under the same display name, so a paired device
                // is not listed twice.
                pairableDevices.TryAdd(InputDeviceUtilities.GetDisplayName(liveInputComponent, true), liveInputComponent);
                // The loop stops after the first paired device of this type, so at most one paired
                // device per type is added.
                break;
            }

            foreach (BaseLiveInputComponent liveInputComponent in pairableDevices.Values)
            {
                // Worked out once per entry while the menu is built; the click handler uses this
                // captured value, not a fresh check.
                bool isAlreadyPaired = pairedDevices.Contains(liveInputComponent);

                contextMenuItems.Add(new ContextMenuItem(
                    InputDeviceUtilities.GetDisplayName(liveInputComponent, true),
                    () =>
                    {
                        // A paired device is unpaired by its type from the actor; an unpaired one
                        // is paired directly with this actor.
                        if (isAlreadyPaired)
                        {
                            ScenePresenter.instance.UnpairInputDeviceFromActorOfType(liveInputComponent.GetInputDeviceType(), newtonComponent);
                        }
                        else
                        {
                            ScenePresenter.instance.PairLiveInputWithActor(newtonComponent, liveInputComponent);
                        }
                    },
                    true,
                    null,
                    InputDeviceUtilities.GetInputDeviceTypeIcon(liveInputComponent, SpriteSizes.SMALL).texture,
                    true,
                    true,
                    isSelected: isAlreadyPaired,
                    postActionCallback: _liveInputPairingContextMenu.OpenContextMenu
                ));
            }

            // Each type's entries are added as one batch after the loop.
            _liveInputPairingContextMenu.AddMenuItems(contextMenuItems);
        }

        /// <summary>
        /// Clears the entries on close so the next open lists the current pairing state.
        /// </summary>
        private void LiveInputPairingContextMenu_onContextMenuClosed(object sender, EventArgs e)
        {
            _liveInputPairingContextMenu.ClearMenuEntries();

            IsPairingPanelOpen = false;
            RaiseOnValueChanged();
        }

        #endregion - LiveInput Context Menu -

        #region - Retargeting Context Menu -

        /// <summary>
        /// Builds one entry per retargeting option for the selected actor's entity.
        /// </summary>
        private void RetargetingContextMenu_onContextMenuOpen(object sender, EventArgs e)
        {
            if (_activeScene == null)
            {
                throw new NullReferenceException(nameof(_activeScene));
            }

            if (!ScenePresenter.instance.TryGetSelectedActor(out UIActor actor, out Entity entity, out NewtonComponent newton, out IActorClip clip))
            {
                throw new NullReferenceException("Could not find any selected Actor");
            }

            // With no characters in the scene this returns with no items added and leaves
            // IsRetargetingPanelOpen false.
            if (!AreCharactersInScene()) return;

            // The option list comes from StudioRetargetingHelper; each option supplies its label
            // and click action.
            List<StudioRetargetingHelper.RetargetingOptions> retargetingOptions = StudioRetargetingHelper.GetRetargetingActionsForActor(_activeScene, entity);
            foreach (StudioRetargetingHelper.RetargetingOptions option in retargetingOptions)
            {
                // Options with IsAvailable false are shown as selected.
                _retargetingContextMenu.AddMenuItem(new ContextMenuItem(
                    option.TargetName,
                    option.RetargetingAction,
                    true,
                    null,
                    null,
                    true,
                    true,
                    isSelected: !option.IsAvailable));
            }

            IsRetargetingPanelOpen = true;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Clears the entries on close so the option list is rebuilt on the next open.
        /// </summary>
        private void RetargetingContextMenu_onContextMenuClosed(object sender, EventArgs e)
        {
            _retargetingContextMenu.ClearMenuEntries();

            IsRetargetingPanelOpen = false;
            RaiseOnValueChanged();
        }

        #endregion - Retargeting Context Menu -

        #region - Methods -

        /// <summary>
        /// Resets every button, panel and tooltip value except IsCalibrationInProgress; it sends no
        /// change notification of its own.
        /// </summary>
        private void ClearSelectedItemValues()
        {
            IsCalibrateButtonVisible = false;
            IsCalibrateButtonEnabled = false;
            IsCoilCalibrationAvailable = false;

            IsCameraFollowVisible = false;
            IsCameraFollowActive = false;

            IsVisibilityButtonVisible = false;
            IsVisibilityPanelOpen = false;

            IsEditActorButtonVisible = false;
            IsEditActorButtonEnabled = false;
            IsEditActorPanelOpen = false;

            IsPairingButtonVisible = false;
            IsPairingButtonEnabled = false;
            IsPairingPanelOpen = false;

            IsRetargetingButtonVisible = false;
            IsRetargetingButtonEnabled = false;
            IsRetargetingPanelOpen = false;

            CalibrateButtonTooltipText = null;
            PairingButtonTooltipText = null;
            RetargetingButtonTooltipText = null;
        }

        /// <summary>
        /// Clears everything, then fills in two independent branches: humanoid entity buttons and
        /// actor buttons. A selection that matches both gets both sets, and one that matches
        /// neither leaves everything hidden.
        /// </summary>
        private void UpdateFromCurrentSceneSelection()
        {
            ClearSelectedItemValues();

            // Handle Entity with HumanoidComponent
            if (ScenePresenter.instance.TryGetSelectedEntity(out Entity entity) &&
                entity.TryGetComponent(out HumanoidComponent _))
            {
                IsCameraFollowVisible = true;
                // A reference comparison: with nothing selected and no follow target both sides
                // are null, but the branch is only reached with a selected entity.
                IsCameraFollowActive = _currentCameraFollowItem == _selectedSceneItem;
                // Visibility is offered only when the entity also has an AnimatableComponent and
                // the EntityVisualizer agrees it can set its visibility state.
                IsVisibilityButtonVisible = entity.TryGetComponent(out AnimatableComponent _) &&
                                            Assets.Studio2.Scripts.Views.Entities3DView.EntityVisualizer.Instance.CanSetVisibilityState(entity);
            }

            // Handle Actor/NewtonComponent
            if (ScenePresenter.instance.TryGetSelectedActor(out UIActor actor, out Entity _, out NewtonComponent newton, out IActorClip _))
            {
                // Isolation mode hides the calibrate and pairing buttons; the edit and retargeting
                // buttons stay visible.
                IsCalibrateButtonVisible = !_isInIsolationMode && newton.IsCalibratable(out string _);
                IsCalibrateButtonEnabled = GetIsCalibrationButtonEnabled(newton);
                // Must be set before the tooltip is built, because GetCalibrateButtonTooltipText
                // reads it.
                IsCoilCalibrationAvailable = actor.IsAttachedCoilLive;

                // For example, with calibration allowed and no live coil the tooltip is "Calibrate
                // pose"; with a live coil it is "Calibrate position (all actors)".
                CalibrateButtonTooltipText = GetCalibrateButtonTooltipText(newton);

                IsEditActorButtonVisible = true;
                IsEditActorButtonEnabled = !_isRecording;

                IsPairingButtonVisible = !_isInIsolationMode;
                IsPairingButtonEnabled = GetIsPairingButtonEnabled(actor);
                // The pairing and retargeting tooltips read the enabled flags set on the line just
                // before, so those lines must stay in this order.
                PairingButtonTooltipText = GetPairingButtonTooltipText();

                IsRetargetingButtonVisible = true;
                IsRetargetingButtonEnabled = GetIsRetargetingButtonEnabled(actor);
                RetargetingButtonTooltipText = GetRetargetingButtonTooltipText();
            }

            RaiseOnValueChanged();
        }

        /// <summary>
        /// Disabled while nothing is selected or while recording; otherwise both the UI context and
        /// the actor's own IsCalibrationAllowed must allow it.
        /// </summary>
        private bool GetIsCalibrationButtonEnabled(NewtonComponent newton)
        {
            if (_selectedSceneItem == null || _isRecording) return false;
            
            return uiContextManager.IsCalibrationAllowed() && newton.IsCalibrationAllowed(out string _);
        }

        /// <summary>
        /// Enabled when the actor already has paired devices, so they can be unpaired, or when any
        /// pairable device exists in the active world.
        /// </summary>
        private bool GetIsPairingButtonEnabled(UIActor actor)
        {
            if (_selectedSceneItem == null || _isRecording) return false;

            return actor.HasPairedDevices || _inputPairingManager.HasAnyPairableInputDevice(_activeScene.world);
        }

        /// <summary>
        /// Enabled when the actor is already retargeted, or when the scene has at least one
        /// character to retarget to.
        /// </summary>
        private bool GetIsRetargetingButtonEnabled(UIActor actor)
        {
            if (_selectedSceneItem == null || _isRecording) return false;

            return actor.IsRetargeted || AreCharactersInScene();
        }

        /// <summary>
        /// Checks in priority order: the UI context veto, then the actor's own reason string, then
        /// the coil mode.
        /// </summary>
        private string GetCalibrateButtonTooltipText(NewtonComponent newton)
        {
            if (!uiContextManager.IsCalibrationAllowed())
            {
                return "Calibration not allowed in the current state";
            }

            if (!newton.IsCalibrationAllowed(out string calibratableReason))
            {
                return calibratableReason;
            }

            if (!IsCoilCalibrationAvailable)
            {
                return "Calibrate pose";
            }

            return "Calibrate position (all actors)";
        }

        /// <summary>
        /// Recording wins over everything else; otherwise the text follows IsPairingButtonEnabled,
        /// which must already be set.
        /// </summary>
        private string GetPairingButtonTooltipText()
        {
            if (_isRecording)
            {
                return "Live input pairing not allowed while recording";
            }

            if (IsPairingButtonEnabled)
            {
                return "Pair with live input devices";
            }

            return "No live input devices connected";
        }

        /// <summary>
        /// Same order as the pairing tooltip: recording first, then the enabled flag set just
        /// before.
        /// </summary>
        private string GetRetargetingButtonTooltipText()
        {
            if (_isRecording)
            {
                return "Cannot retarget while recording";
            }

            if (IsRetargetingButtonEnabled)
            {
                return "Retarget to a Character";
            }

            return "No Characters added to the scene";
        }

        /// <summary>
        /// Bound to the calibrate-all shortcut; when BlockActionInStates returns true the request
        /// is dropped silently.
        /// </summary>
        private void CalibrateAll()
        {
            if (uiContextManager.BlockActionInStates(false, false, false, false))
            {
                return;
            }

            StudioUIManager.FireOnRequestAllNewtonsCalibration();
        }

        /// <summary>
        /// False when no scene is loaded; otherwise true if the world holds at least one character.
        /// </summary>
        private bool AreCharactersInScene()
        {
            IStudioScene studioScene = _activeScene;
            if (studioScene == null) return false;
            
            return studioScene.world.GetCharacters().Count > 0;
        }
        
        #endregion - Methods -

        #region - Public - OnClickEvents -

        /// <summary>
        /// Public click and shortcut target; the blocking check runs first and returns early when
        /// the current state blocks the action.
        /// </summary>
        public void ToggleCameraFollow()
        {
            if (uiContextManager.BlockActionInStates(false, true, false, false))
            {
                return;
            }

            // Uses the flag from the last refresh to choose between stopping and starting the
            // follow.
            if (IsCameraFollowActive)
            {
                ScenePresenter.instance.RequestStopCameraFollow();
            }
            else
            {
                ScenePresenter.instance.RequestCameraFollowSelectedItem();
            }
        }

        /// <summary>
        /// Opens the actor profile floating panel in editing mode for the selected actor's entity,
        /// and throws InvalidOperationException when the selection is not an actor.
        /// </summary>
        public void EditSelectedActor()
        {
            if (!ScenePresenter.instance.TryGetSelectedActor(out UIActor _, out Entity entity, out NewtonComponent _, out IActorClip _))
            {
                throw new InvalidOperationException($"{_selectedSceneItem.Name} is not an Actor");
            }

            FloatingPanel.Get<Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile.ActorProfileFloatingPanel>(FloatingPanelIdentity.ACTOR_PROFILE_PANEL).
                OpenActorEdit(entity, Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile.ActorProfilePanelMode.EDITING_ACTOR);
        }

        /// <summary>
        /// Shortcut and click target for calibrating one actor; the blocking check runs before the
        /// actor lookup.
        /// </summary>
        public void CalibrateSelectedActor()
        {
            if (uiContextManager.BlockActionInStates(false, false, false, false))
            {
                return;
            }

            if (!ScenePresenter.instance.TryGetSelectedActor(out UIActor _, out Entity _, out NewtonComponent newton, out IActorClip _))
            {
                throw new InvalidOperationException($"{_selectedSceneItem.Name} is not an Actor");
            }

            // Sends a single-actor calibration request for the selected actor's NewtonComponent
            // through StudioUIManager.
            StudioUIManager.FireOnRequestNewtonCalibration(new Assets.Studio2.Scripts.Views.SceneView.UI.Calibration.CalibrationRequestArgs(newton, false));
        }

        #endregion - Public - OnClickEvents -
    }
}
