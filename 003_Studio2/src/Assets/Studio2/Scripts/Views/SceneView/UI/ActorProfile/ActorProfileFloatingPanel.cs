/*
 * Runs a floating panel that edits an actor's name, color and body measurements in one of three
 * modes: editing a saved preset, adding a new actor, or editing an actor already in the scene.
 * OpenPresetEdit, AddNewActor and OpenActorEdit set _panelMode and the object being edited, load
 * the child managers with its values, then place and open the panel. While the panel is open,
 * events from the name, color and measurement managers write changes into the live
 * ActorProfileComponent or the preset data. On close, OnPanelClose commits per mode if
 * SaveActorProfile set _saveChanges; otherwise it deletes the temporary actor or restores the
 * snapshot taken at open, then clears the session state.
 */
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Views.DashboardView;
using Assets.Studio2.Scripts.Views.Entities3DView;
using Entities;
using Entities.Abstractions;
using Entities.Animation;
using Entities.Components;
using Entities.Helper;
using Entities.Persistence.IWorld;
using Entities.Pipeline;
using Jalvorix.Smartsuit.Studio;
using Serilog;
using System;
using System.Linq;
using System.Threading.Tasks;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Models.DataClasses;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Utilities;
using StudioRuntimes;
using UnityEngine;
using CameraViewActorArgs = Studio2.Scripts.Models.DataClasses.CameraViewActorArgs;
using FixedCameraViews = Studio2.Scripts.Models.DataClasses.FixedCameraViews;
using IWorld = Entities.Persistence.IWorld.IWorld;
using StudioPresetType = StudioRuntimes.Presets.StudioPresetType;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.ActorProfile
{
    public class ActorProfileFloatingPanel : PopupFloatingPanelSerializedProperty
    {
        /// <summary>
        /// Local x position of the panel in the two actor modes; preset mode uses 0.
        /// </summary>
        public const float ACTOR_EDIT_POSX_OFFSET = 360f;

        [SerializeField]
        private ActorNameManager _actorNameManager;
        [SerializeField]
        private ActorProfileColorStageManager _colorStageManager;
        [SerializeField]
        private ActorProfileMeasurementsManager _measurementsManager;

        [StudioInject(StudioInjectionKey.IPresetsManager)]
        private readonly StudioRuntimes.Managers.IPresetsManager _presetsManager;

        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;
        [StudioInject(StudioInjectionKey.IJalvorixDeviceManager)]
        private readonly StudioRuntimes.Managers.IJalvorixDeviceManager _jalvorixDeviceManager;
        [StudioInject(StudioInjectionKey.IInputPairingManager)]
        private readonly StudioRuntimes.Managers.IInputPairingManager _inputPairingManager;

        /// <summary>
        /// Assigned only by the onSceneLoaded handler. AddNewActor, AddActorToScene and
        /// UpdateActorProfile dereference it, so a scene must have loaded after this panel's Awake.
        /// </summary>
        private StudioRuntimes.IStudioScene _activeScene;
        private ActorProfilePanelMode _panelMode;

        private Entity _actorEntity;
        private ActorProfileComponent _actorProfileComponent;

        /// <summary>
        /// Assigned only by OpenPresetEdit. In preset mode the measurement handlers write straight
        /// into its PresetData.
        /// </summary>
        private StudioRuntimes.Presets.IActorProfilePreset _presetBeingEdited;

        /// <summary>
        /// Set only by SaveActorProfile just before closing. OnPanelClose reads it to choose
        /// between commit and rollback, and ResetValues clears it.
        /// </summary>
        private bool _saveChanges;
        /// <summary>
        /// Captured when the panel opens. It is used to restore an edited actor on cancel and is
        /// passed to the tracking calls as the before-values.
        /// </summary>
        private ActorProfileData _initialProfileValues;

        private ActorNameTooltipFloatingPanel _mActorNameTooltipFloatingPanel;
        /// <summary>
        /// Looked up on first access and cached once the lookup returns non-null.
        /// </summary>
        private ActorNameTooltipFloatingPanel _actorNameTooltipFloatingPanel
        {
            get
            {
                if (_mActorNameTooltipFloatingPanel == null)
                {
                    _mActorNameTooltipFloatingPanel = FloatingPanel.Get<ActorNameTooltipFloatingPanel>(FloatingPanelIdentity.ACTOR_NAME_TOOLTIP_PANEL);
                }

                return _mActorNameTooltipFloatingPanel;
            }
        }

        private global::Studio2.Scripts.Managers.ShortcutsManager.ShortcutsManager shortcutsManager => StudioRuntimeUnity.shortcutsManager;

        private ILogger _logger;

        protected override void Awake()
        {
            base.Awake();
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<ActorProfileFloatingPanel>()
                .WithUnityContext(this);
            // Each subscription made here is removed in OnDestroy. The scene subscription must be
            // in place before any open that needs _activeScene.
            ScenePresenter.instance.onSceneLoaded += ScenePresenter_onSceneLoaded;
            _actorNameManager.onActorNameChanged += ActorNameManager_onActorNameChanged;
            _colorStageManager.onColorSelected += ColorStageManager_onColorSelected;
            _measurementsManager.onMeasurementValueChange += MeasurementsManager_onMeasurementValueChange;
            _measurementsManager.onMeasurementRevertToDefault += MeasurementsManager_onMeasurementRevertToDefault;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            ScenePresenter.instance.onSceneLoaded -= ScenePresenter_onSceneLoaded;
            _actorNameManager.onActorNameChanged -= ActorNameManager_onActorNameChanged;
            _colorStageManager.onColorSelected -= ColorStageManager_onColorSelected;
            _measurementsManager.onMeasurementValueChange -= MeasurementsManager_onMeasurementValueChange;
            _measurementsManager.onMeasurementRevertToDefault -= MeasurementsManager_onMeasurementRevertToDefault;
        }

        protected override void OnPanelOpen()
        {
            base.OnPanelOpen();
            // Both Enter keys call SaveActorProfile until OnPanelClose unbinds them.
            shortcutsManager.SubscribeToKeyboardShortcut("submit-enter", SaveActorProfile);
            shortcutsManager.SubscribeToKeyboardShortcut("submit-numpad-enter", SaveActorProfile);
            _actorNameManager.OnPanelOpen();
            // Highlights the swatch that matches CurrentColor, which each open method sets before
            // calling OpenFloatingPanel.
            _colorStageManager.SetSelectedColorElementOnEdit(CurrentColor);
            ScenePresenter.instance.SetActorProfileEditState(true, _actorEntity);
            RaiseOnValueChanged();
        }

        protected override async void OnPanelClose()
        {
            base.OnPanelClose();
            shortcutsManager.UnsubscribeFromKeyboardShortcut("submit-enter", SaveActorProfile);
            shortcutsManager.UnsubscribeFromKeyboardShortcut("submit-numpad-enter", SaveActorProfile);
            // The shortcut unbinding above always runs. Everything below, including ResetValues,
            // runs only while this edit flag is set.
            if (!StudioUIManager.uiContextManager.isActorProfileEditActive.Value)
            {
                return;
            }
            ScenePresenter.instance.SetActorProfileEditState(false, _actorEntity);
            StudioUIManager.FireOnRequestPreviousCameraView();
            // Null in preset mode, because only OpenActorEdit assigns the component and
            // ResetValues clears it.
            if (_actorProfileComponent != null)
            {
                _actorProfileComponent.IsEditProfileMode = false;
            }
            if (_saveChanges)
            {
                if (_actorProfileComponent != null)
                {
                    // The edited name is put on the entity before the mode switch, so the adding
                    // and editing branches that build data from the component run after the name
                    // is in place.
                    _actorProfileComponent.entity.name = _actorNameManager.ActorName;
                }

                switch (_panelMode)
                {
                    case ActorProfilePanelMode.EDITING_PRESET:
                        UpdateActorPreset();
                        break;
                    case ActorProfilePanelMode.ADDING_ACTOR:
                        // AddActorPreset is async void and cannot be awaited, so the preset save
                        // runs alongside AddActorToScene; only the scene add is awaited.
                        AddActorPreset();
                        await AddActorToScene();
                        break;
                    case ActorProfilePanelMode.EDITING_ACTOR:
                        UpdateActorProfile();
                        break;
                    default:
                        break;
                }

                // In ADDING_ACTOR this fires only after the scene element creation has finished or
                // its error popup has been shown.
                StudioUIManager.FireOnSaveActorProfile();
            }
            else
            {
                switch (_panelMode)
                {
                    case ActorProfilePanelMode.ADDING_ACTOR:
                        // A cancelled add only removes the temporary visualized actor; nothing was
                        // added to the scene.
                        EntityVisualizer.Instance.DeleteTempActor();
                        break;
                    case ActorProfilePanelMode.EDITING_ACTOR:
                        // A cancelled edit undoes the live changes that the color and measurement
                        // handlers wrote into the component.
                        RestoreToInitialActorProfileValues();
                        break;
                    default:
                        break;
                }
            }

            // Refreshes the tooltip for whichever actor is selected once the commit or rollback is
            // done.
            if (ScenePresenter.instance.TryGetSelectedActor(out var _, out Entity entity, out NewtonComponent _, out IActorClip _))
            {
                _actorNameTooltipFloatingPanel.OnNewEntitySelected(entity);
            }
            // Runs last because the branches above still read _actorEntity and
            // _actorProfileComponent. In ADDING_ACTOR it runs only after the awaited scene add
            // completes.
            ResetValues();
        }

        private void ScenePresenter_onSceneLoaded(object sender, StudioRuntimes.IStudioScene scene)
        {
            _activeScene = scene;
        }

        private void ActorNameManager_onActorNameChanged(object sender, EventArgs e)
        {
            RaiseOnValueChanged();
        }

        private void ColorStageManager_onColorSelected(object sender, Color newColor)
        {
            // In preset mode only CurrentColor changes, and UpdateActorPreset writes it on commit.
            // In the actor modes the color reaches the visualizer and the component at once, which
            // is why a cancel must restore it.
            SetCurrentColor(newColor);
            switch (_panelMode)
            {
                case ActorProfilePanelMode.EDITING_PRESET:
                    break;
                case ActorProfilePanelMode.EDITING_ACTOR:
                case ActorProfilePanelMode.ADDING_ACTOR:
                    EntityVisualizer.Instance.ChangeColorOfVisualizedEntity(_actorEntity, newColor); 
                    _actorProfileComponent.color = EntityHelper.ConvertToEntity(newColor);
                    break;
                default:
                    break;
            }
            _actorNameTooltipFloatingPanel.OnNewEntitySelected(_actorEntity);
        }

        private void MeasurementsManager_onMeasurementValueChange(object sender, ActorMeasurementValueChangedArgs args)
        {
            // Null args skip the dimension write and refresh and only raise the value change.
            if (args != null)
            {
                SetActorProfileDimension(args.Measurement, args.NewValue);
                RefreshActorProfileAfterDimensionChange();
            }

            RaiseOnValueChanged();
        }

        private void MeasurementsManager_onMeasurementRevertToDefault(object sender, EventArgs e)
        {
            switch (_panelMode)
            {
                case ActorProfilePanelMode.EDITING_ACTOR:
                case ActorProfilePanelMode.ADDING_ACTOR:
                    ActorProfileHelper.ResetDimensionsToDefault(_actorProfileComponent);
                    break;
                case ActorProfilePanelMode.EDITING_PRESET:
                    ActorProfileHelper.ResetDimensionsToDefault(_presetBeingEdited.PresetData);
                    break;
                default:
                    // Unlike the other mode switches in this class, an unknown mode throws here
                    // instead of doing nothing.
                    throw new NotImplementedException(_panelMode.ToString());
            }

            RefreshActorProfileAfterDimensionChange();
        }

        private void UpdateActorPreset()
        {
            // Builds new data from the UI state: the name field, CurrentColor, and each
            // measurement's meters value keyed by its dimension. ToDictionary throws if two
            // measurements share a dimension.
            var profileData = new ActorProfileData(_actorNameManager.ActorName,
                color: EntityHelper.ConvertToEntity(CurrentColor),
                dimensions: _measurementsManager.GetAllMeasurementValues().ToDictionary(x => x.value.Dimension, x => x.CurrentMetersValue));

            DashboardPresenter.instance.UpdatePreset(_presetBeingEdited, profileData);
            // Tracking receives the preset's data after the update together with the snapshot
            // taken at open.
            _mixPanelTrackingManager.TrackActorProfileUpdated(_presetBeingEdited.PresetData, _initialProfileValues, _panelMode);
        }

        /// <summary>
        /// Async void, so the caller cannot await or catch; any failure while creating the data or
        /// saving is caught here and shown in an error popup.
        /// </summary>
        private async void AddActorPreset()
        {
            //It tries to create the preset from the tmp actor profile and entity name
            try
            {
                var actorProfileData = new ActorProfileData(_actorProfileComponent);
                await DashboardPresenter.instance.AddPreset(StudioPresetType.ACTOR_PROFILE_PRESET, actorProfileData.Name, actorProfileData);
            }
            catch (Exception e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.CREATE_ACTOR_PRESET_FAILED, e);
            }
        }

        private async Task AddActorToScene()
        {
            try
            {
                // The temporary actor is deleted before a scene element is created from the same
                // entity, so on failure the popup appears and the temporary actor is already gone.
                EntityVisualizer.Instance.DeleteTempActor();
                await _activeScene.CreateSceneElement(_actorProfileComponent.entity);
            }
            catch (Exception e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.SCENE_ADD_ACTOR_FAILED, e, transform);
            }
        }

        /// <summary>
        /// Color channels are scaled by 255, clamped to 0..255 and truncated to bytes; for example
        /// r = 0.5 gives 127.5, then 127. Returns early when the entity has no NewtonComponent, and
        /// any exception is only logged as a warning.
        /// </summary>
        private void UpdateRingLedIfNeedIt(EntityTypes.Color.Color color)
        {
            try
            {
                StudioRuntimes.JalvorixDevices.IJalvorixDevice actorJalvorixRightDevice = null;
                StudioRuntimes.JalvorixDevices.IJalvorixDevice actorJalvorixLeftDevice = null;
                var newton = _actorEntity.GetComponent<NewtonComponent>();
                if (newton == null)
                    return;

                var pairedGloveRight = newton.GetPairedSmartgloveLeft();
                if (pairedGloveRight != null && _jalvorixDeviceManager.TryGetJalvorixDevice(pairedGloveRight.liveAction, out actorJalvorixRightDevice))
                {
                    _jalvorixDeviceManager.SetRingLed(actorJalvorixRightDevice, (byte)Math.Clamp(color.r * 255, 0, 255), (byte)Math.Clamp(color.g * 255, 0, 255), (byte)Math.Clamp(color.b * 255, 0, 255));
                }
                var pairedGloveLeft = newton.GetPairedSmartgloveRight();
                if (pairedGloveLeft != null && _jalvorixDeviceManager.TryGetJalvorixDevice(pairedGloveLeft.liveAction, out actorJalvorixLeftDevice))
                {
                    _jalvorixDeviceManager.SetRingLed(actorJalvorixLeftDevice, (byte)Math.Clamp(color.r * 255, 0, 255), (byte)Math.Clamp(color.g * 255, 0, 255), (byte)Math.Clamp(color.b * 255, 0, 255));
                }
            }
            catch (Exception e)
            {
                Logger.Warning(e, "Failed to update ring led color");
            }
        }

        private void UpdateActorProfile()
        {
            try
            {
                var profileData = new ActorProfileData(_actorProfileComponent);
                _activeScene.SetActorProfileData(_actorEntity, profileData);
                _mixPanelTrackingManager.TrackActorProfileUpdated(profileData, _initialProfileValues, _panelMode);
                // Tracking and the LED update run only if SetActorProfileData did not throw.
                UpdateRingLedIfNeedIt(_actorProfileComponent.color);
            }
            catch (Exception e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.SCENE_EDIT_ACTOR_FAILED, e, transform);
            }
        }

        #region Public API
        /// <summary>
        /// These values are computed on each read from _panelMode and the child managers.
        /// </summary>
        public string PanelTitle => GetPanelTitle();
        public string SaveButtonText => GetSaveButtonText();
        public string SaveDisabledReasonText => GetDisabledSaveButtonTooltip();
        public string AdditionalMeasurementsCount => _measurementsManager.OptionalMeasurementsCount.ToString();
        public Color CurrentColor { get; private set; }
        public bool EditingPreset => _panelMode == ActorProfilePanelMode.EDITING_PRESET;
        public bool AdditionalMeasurementsContainerVisible { get; private set; }

        /// <summary>
        /// True exactly when the tooltip text is null, empty or whitespace;
        /// GetDisabledSaveButtonTooltip returns null once every check passes.
        /// </summary>
        public bool SaveButtonEnabled => String.IsNullOrWhiteSpace(SaveDisabledReasonText);

        public void ToggleAdditionalMeasurementsContainer()
        {
            AdditionalMeasurementsContainerVisible = !AdditionalMeasurementsContainerVisible;
            RaiseOnValueChanged();
        }

        public void SaveActorProfile()
        {
            // Enter presses arrive here too, so a focused name or measurement field blocks the
            // save and the close.
            if (AnyInputFieldSelected())
                return;
            if (!SaveButtonEnabled)
                return;
            _saveChanges = true;
            CloseFloatingPanel();
        }

        public void DeletePreset()
        {
            DashboardPresenter.instance.RequestRemovePreset(_presetBeingEdited);
            CloseFloatingPanel();
        }

        public void OpenPresetEdit(StudioRuntimes.Presets.IActorProfilePreset preset)
        {
            StudioRuntimes.Presets.IActorProfilePreset effectivePreset;
            // The type test holds for any non-null argument of this parameter type, so
            // CanBeModified decides. A null preset throws a NullReferenceException when that
            // property is read.
            if (preset.CanBeModified && preset is StudioRuntimes.Presets.IActorProfilePreset)
            {
                effectivePreset = preset;
            }
            else
            {
                throw new InvalidOperationException($"Can not delete this preset of type {preset.GetType()}");
            }

            _panelMode = ActorProfilePanelMode.EDITING_PRESET;
            _presetBeingEdited = effectivePreset;
            _actorNameManager.SetActorName(_presetBeingEdited.PresetData.Name);
            CurrentColor = EntityHelper.ConvertToUnity(_presetBeingEdited.PresetData.Color);
            _measurementsManager.Initialize(_presetBeingEdited.PresetData);
            // Used as the before-values for tracking when the preset is committed.
            _initialProfileValues = _presetBeingEdited.PresetData;
            SetupFloatingPanel();
            OpenFloatingPanel();
        }

        public void AddNewActor()
        {
            _panelMode = ActorProfilePanelMode.ADDING_ACTOR;
            // Builds a temporary entity that is shown through the visualizer and only becomes a
            // scene element when AddActorToScene runs on save.
            var actorEntity = EntityFactory.CreateEntityWithActorProfile();

            actorEntity.AddComponentIfNotExist<Entities.Components.Animation.AnimatableComponent>();
            // Reads _activeScene, so this throws if no scene has loaded.
            actorEntity.transform.SetLocalPosition(_activeScene.world.GetFreeNewtonPosition());
            actorEntity.name = null;

            _actorNameManager.SetActorName(null);

            //Sets a new Random Color
            var actorColor = _colorStageManager.SetRandomColor();
            // SetRandomColor runs with its default, so ColorStageManager_onColorSelected does not
            // fire and the color is written to the component here instead.
            actorEntity.GetComponent<ActorProfileComponent>().color = EntityHelper.ConvertToEntity(actorColor);

            EntityVisualizer.Instance.ConvertTempActorEntityToUnity(actorEntity);

            OpenActorEdit(actorEntity, ActorProfilePanelMode.ADDING_ACTOR);
        }

        public void OpenActorEdit(Entity actorEntity, ActorProfilePanelMode panelMode = ActorProfilePanelMode.EDITING_ACTOR)
        {
            _panelMode = panelMode;
            _actorEntity = actorEntity;
            // The entity must have an ActorProfileComponent. Otherwise this throws after
            // _panelMode and _actorEntity have already been overwritten.
            if (!_actorEntity.TryGetComponent(out _actorProfileComponent))
            {
                throw new InvalidOperationException($"Could not find {typeof(ActorProfileComponent)} in Entity {_actorEntity.name}");
            }

            // Moves the actor to the world origin with identity rotation. In ADDING_ACTOR this
            // overrides the free position chosen in AddNewActor.
            actorEntity.transform.SetWorldPosition(System.Numerics.Vector3.Zero);
            actorEntity.transform.SetWorldRotation(System.Numerics.Quaternion.Identity);
            _actorProfileComponent.IsEditProfileMode = true;
            // The snapshot is taken after edit mode is switched on and before any panel edits, so
            // a cancel restores these values.
            _initialProfileValues = new ActorProfileData(_actorProfileComponent);
            _actorNameManager.SetActorName(_actorEntity.name);
            CurrentColor = EntityHelper.ConvertToUnity(_actorProfileComponent.color);
            _measurementsManager.Initialize(_actorProfileComponent);
            
            StudioUIManager.FireOnCameraViewActor(new CameraViewActorArgs(actorEntity, FixedCameraViews.Front, true));

            _actorNameTooltipFloatingPanel.OnNewEntitySelected(_actorEntity);
            SetupFloatingPanel();
            OpenFloatingPanel();
        }
        #endregion Public API

        public override FloatingPanelIdentity Identity { get; } = FloatingPanelIdentity.ACTOR_PROFILE_PANEL;

        private void SetupFloatingPanel()
        {
            // Actor modes use a non-blocking panel offset by ACTOR_EDIT_POSX_OFFSET, preset mode
            // uses a blocking panel at the origin, and an unknown mode leaves the panel as it is.
            switch (_panelMode)
            {
                case ActorProfilePanelMode.EDITING_ACTOR:
                case ActorProfilePanelMode.ADDING_ACTOR:
                    ConvertToNonBlocking();
                    PanelTransform.localPosition = new Vector3(ACTOR_EDIT_POSX_OFFSET, 0, 0);
                    break;
                case ActorProfilePanelMode.EDITING_PRESET:
                    ConvertToBlocking();
                    PanelTransform.localPosition = new Vector3(0, 0, 0);
                    break;
                default:
                    break;
            }
        }

        private void SetCurrentColor(Color color)
        {
            CurrentColor = color;
            RaiseOnValueChanged();
        }

        private void SetActorProfileDimension(ActorProfileMeasurement measurement, float newValue)
        {
            // Actor modes only store the value here, and RefreshActorProfileAfterDimensionChange
            // applies it to the skeleton. Preset mode stores it and then runs AutoScaleDimensions
            // on the preset data right away.
            switch (_panelMode)
            {
                case ActorProfilePanelMode.EDITING_ACTOR:
                case ActorProfilePanelMode.ADDING_ACTOR:
                    _actorProfileComponent.SetDimension(measurement.Dimension, newValue);
                    break;
                case ActorProfilePanelMode.EDITING_PRESET:
                    _presetBeingEdited.PresetData.SetDimension(measurement.Dimension, newValue);
                    ActorProfileHelper.AutoScaleDimensions(_presetBeingEdited.PresetData);
                    break;
                default:
                    break;
            }
        }

        private void RefreshActorProfileAfterDimensionChange()
        {
            // Only ADDING_ACTOR flushes the world's current event queue after applying the profile
            // to the skeleton. The cast to Entities.Persistence.World is required for that call.
            switch (_panelMode)
            {
                case ActorProfilePanelMode.EDITING_ACTOR:
                case ActorProfilePanelMode.ADDING_ACTOR:
                    _actorProfileComponent.ApplyProfileToSkeleton();
                    if (_panelMode == ActorProfilePanelMode.ADDING_ACTOR)
                    {
                        _actorEntity.world.As<Entities.Persistence.World>().FireCurrentEventQueue();
                    }
                    _measurementsManager.RefreshMeasurementsInputValues();
                    break;
                case ActorProfilePanelMode.EDITING_PRESET:
                    _measurementsManager.RefreshMeasurementsInputValues();
                    break;
                default:
                    break;
            }
            RaiseOnValueChanged();
        }

        private void RestoreToInitialActorProfileValues()
        {
            // Writes the snapshot back into the component and repaints the visualized entity in
            // the restored color.
            _actorProfileComponent.SetFromActorProfileData(_initialProfileValues);
            EntityVisualizer.Instance.ChangeColorOfVisualizedEntity(_actorEntity, EntityHelper.ConvertToUnity(_actorProfileComponent.color), false);
        }

        private string GetSaveButtonText()
        {
            // An unknown mode throws here, while GetPanelTitle falls back to the edit title.
            switch (_panelMode)
            {
                case ActorProfilePanelMode.ADDING_ACTOR:
                    return "Add Actor";
                case ActorProfilePanelMode.EDITING_ACTOR:
                case ActorProfilePanelMode.EDITING_PRESET:
                    return "Save changes";
                default:
                    throw new NotImplementedException(_panelMode.ToString());
            }
        }

        private string GetDisabledSaveButtonTooltip()
        {
            // The checks run in this order and the first one that fails supplies the tooltip; for
            // example, an invalid name hides any measurement problems.
            if (!_actorNameManager.IsActorNameValid)
                return "Enter a valid Actor name";
            if (!_measurementsManager.RequiredFieldsFilled())
                return "Fill out all required measurement fields";
            if (_measurementsManager.HasIncompleteFields())
                return "Some measurement fields are incomplete";
            return null;
        }

        private string GetPanelTitle()
        {
            switch (_panelMode)
            {
                case ActorProfilePanelMode.ADDING_ACTOR:
                    return "Add new Actor";
                case ActorProfilePanelMode.EDITING_PRESET:
                    return "Edit Actor preset";
                case ActorProfilePanelMode.EDITING_ACTOR:
                default:
                    return "Edit Actor profile";
            }
        }

        private bool AnyInputFieldSelected()
        {
            if (_actorNameManager.IsSelected())
                return true;
            if (_measurementsManager.IsAnyFieldSelected())
                return true;
            return false;
        }
        /// <summary>
        /// Clears per-session references and flags. _panelMode, CurrentColor, _initialProfileValues
        /// and _activeScene are kept and are overwritten on the next open.
        /// </summary>
        private void ResetValues()
        {
            _actorEntity = null;
            _actorProfileComponent = null;
            _presetBeingEdited = null;
            _saveChanges = false;
            AdditionalMeasurementsContainerVisible = false;
            _actorNameManager.ResetValues();
        }
    }
}
