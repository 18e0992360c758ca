/*
 * Dashboard controller for destructive and preset actions. Awake publishes a static instance for
 * other code to reach. Each action first asks the user through a confirmation dialog or a string
 * input popup, then calls the dashboard API or the presets manager, and records the completed
 * action with the tracking manager. Collaborators come from field injection keyed by
 * StudioInjectionKey, and the confirmation dialog panel is looked up lazily on first use. Three
 * helpers map each supported preset type, Actor, Export and FaceAccessor, to the error code shown
 * when that action fails, and throw for any other type.
 */
using System;
using System.Threading.Tasks;
using UnityEngine;
using Jalvorix.Smartsuit.Studio;
using Studio2.Scripts.DependencyInjection;
using StudioRuntimes.FileAPI.Dashboard;
using StudioRuntimes.Managers;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.UI.Elements;
using GarmeDor.models;
using Assets.Studio2.Scripts.Models;
using Assets.Studio2.Scripts.UI;
using Studio2.Scripts.Utilities;
using Assets.Studio2.Scripts.UI.Elements;
using Entities.Abstractions.Helper;
using Entities.Extensions;
using Assets.Studio2.Scripts.Managers;
using Studio2.Scripts.Managers;
using StudioRuntimes.Presets;

namespace Assets.Studio2.Scripts.Views.DashboardView
{
    public class DashboardPresenter : InjectableMonoBehaviour
    {

        /// <summary>
        /// Assigned in Awake; if more than one presenter wakes, the last one to do so is the one
        /// stored.
        /// </summary>
        public static DashboardPresenter instance;

        private ConfirmationDialogPanel _mConfirmationDialogPanel;

        [StudioInject(StudioInjectionKey.DashboardAPI)]
        private readonly IDashboardAPI _dashboardAPI;

        [StudioInject(StudioInjectionKey.IStudioSceneManager)]
        private readonly ISceneManager _sceneManager;

        [StudioInject(StudioInjectionKey.IPresetsManager)]
        private readonly IPresetsManager _presetsManager;

        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;


        /// <summary>
        /// Fetched on first access and cached; because Unity's null check treats a destroyed panel
        /// as null, a destroyed cached panel is fetched again.
        /// </summary>
        private ConfirmationDialogPanel _confirmationDialogPanel
        {
            get
            {
                if (_mConfirmationDialogPanel == null)
                {
                    _mConfirmationDialogPanel =
                        FloatingPanel.Get<ConfirmationDialogPanel>(FloatingPanelIdentity
                            .CONFIRMATION_DIALOG_PANEL);
                }

                return _mConfirmationDialogPanel;
            }
        }

        private Serilog.ILogger _logger;

        protected override void Awake()
        {
            base.Awake();
            instance = this;

            _logger = global::Entities.Abstractions.Helper.Logger.GetLogger<DashboardPresenter>().WithUnityContext(this);
        }

        /// <summary>
        /// All popup arguments, including the error code, are evaluated before the popup opens, so
        /// an unsupported preset type throws here. On submit the popup calls AddPreset with the
        /// entered name.
        /// </summary>
        public void RequestAddPreset(StudioPresetType type, object presetData)
        {
            FloatingPanel.OpenGenericStringInputPopup(new GenericStringInputFieldPanelData(
                $"Add {type.GetDescription()} preset",
                async presetName => await AddPreset(type, presetName, presetData),
                $"Add a new {type.GetDescription()} preset, available to access for everyone in your team.",
                initialValue: null,
                "Enter preset name...",
                "Save preset",
                GetAddPresetErrorCode(type)));
        }

        /// <summary>
        /// Exceptions from the presets manager propagate to the caller and tracking is skipped.
        /// Tracking uses the type of the preset that was returned.
        /// </summary>
        public async Task AddPreset(StudioPresetType type, string presetName, object presetData)
        {
            IStudioPreset newPreset = await _presetsManager.AddPreset(type, presetName, presetData);
            _mixPanelTrackingManager.TrackPresetAdded(newPreset.PresetType);
        }

        /// <summary>
        /// Fire-and-forget: a failure in either the update or its tracking is caught and shown as
        /// an error popup with the update error code for the preset's type.
        /// </summary>
        public async void UpdatePreset<T>(IStudioPreset<T> preset, object presetData)
        {
            try
            {
                await _presetsManager.UpdatePreset(preset, presetData);
                _mixPanelTrackingManager.TrackPresetEdited(preset.PresetType);

            }
            catch (Exception e)
            {
                ErrorPopupPanel.ShowMessage(
                    GetUpdatePresetErrorCode(preset.PresetType),
                    exception: e);
            }
        }

        /// <summary>
        /// For example, a project with 3 scenes gets a second paragraph warning that those scenes
        /// are deleted too, worded by SingularPluralCountText; with 0 scenes only the question is
        /// shown.
        /// </summary>
        public void RequestRemoveProject(RmpProject project)
        {
            var sceneCount = _dashboardAPI.GetProjectSceneCount(project.project_id);
            var confirmationDialogMessage = $"Are you sure you want to delete the project <b>{project.name}</b>?";
            if (sceneCount > 0)
            {
                confirmationDialogMessage += $"\n\nThis will also delete <b>{sceneCount.SingularPluralCountText("scene")}</b> in the project.";
            }


            _confirmationDialogPanel.SetValuesAndOpen(
                "Delete project?",
                confirmationDialogMessage,
                YesButtonCallback,
                ErrorCode.DELETE_PROJECT_FAILED,
                useStudioLayoutForExceptionDialog: true);

            // Runs only when the user confirms; failures are reported by the dialog with
            // DELETE_PROJECT_FAILED, and tracking follows only a completed delete.
            async Task YesButtonCallback()
            {
                await _dashboardAPI.DeleteProject(project.team_id, project.project_id, true);
                _mixPanelTrackingManager.TrackDashboardProjectDeleted();
            }
        }

        public void RequestRemoveScene(RmpScene scene)
        {
            _confirmationDialogPanel.SetValuesAndOpen(
                "Delete scene?",
                $"Are you sure you want to delete the scene <b>{scene.name}</b>?",
                YesButtonCallback,
                ErrorCode.DELETE_SCENE_FAILED,
                useStudioLayoutForExceptionDialog: true);

            async Task YesButtonCallback()
            {
                // Closes the scene first when it is the one currently active; deleting any other
                // scene closes nothing.
                if (_sceneManager.activeSceneId == scene.scene_id)
                {
                    StudioRuntimeUnity.CloseScene(scene.scene_id);
                }
                await _dashboardAPI.DeleteScene(scene.team_id, scene.project_id, scene.scene_id, true);
                _mixPanelTrackingManager.TrackDashboardSceneDeleted();
            }
        }


        public void RequestRemovePreset(IStudioPreset preset)
        {
            // Presets that cannot be modified are rejected with an exception before any dialog
            // opens.
            if (!preset.CanBeModified)
            {
                throw new InvalidOperationException($"Can not delete this preset of type {preset.GetType()}");
            }

            _confirmationDialogPanel.SetValuesAndOpen(
                $"Delete {preset.PresetTypeName} preset?",
                $"Are you sure you want to delete the {preset.PresetTypeName} preset <b>{preset.PresetName}</b>?",
                YesButtonCallback,
                GetDeletePresetErrorCode(preset.PresetType),
                useStudioLayoutForExceptionDialog: true);

            async Task YesButtonCallback()
            {
                await _presetsManager.DeletePreset(preset);
                _mixPanelTrackingManager.TrackPresetDeleted(preset.PresetType);
            }
        }

        /// <summary>
        /// Add, update and delete each have their own error-code table with the same three
        /// supported types.
        /// </summary>
        public ErrorCode GetAddPresetErrorCode(StudioPresetType type)
        {
            return type switch
            {
                StudioPresetType.Actor => ErrorCode.CREATE_ACTOR_PRESET_FAILED,
                StudioPresetType.Export => ErrorCode.CREATE_EXPORT_OPTIONS_PRESET_FAILED,
                StudioPresetType.FaceAccessor => ErrorCode.CREATE_FACE_FILTERS_PRESET_FAILED,
                _ => throw new NotImplementedException(type.ToString())
            };
        }
        public ErrorCode GetUpdatePresetErrorCode(StudioPresetType type)
        {
            return type switch
            {
                StudioPresetType.Actor => ErrorCode.UPDATE_ACTOR_PRESET_FAILED,
                StudioPresetType.Export => ErrorCode.UPDATE_EXPORT_OPTIONS_PRESET_FAILED,
                StudioPresetType.FaceAccessor => ErrorCode.UPDATE_FACE_FILTERS_PRESET_FAILED,
                _ => throw new NotImplementedException(type.ToString())
            };
        }
        public ErrorCode GetDeletePresetErrorCode(StudioPresetType type)
        {
            return type switch
            {
                StudioPresetType.Actor => ErrorCode.DELETE_ACTOR_PRESET_FAILED,
                StudioPresetType.Export => ErrorCode.DELETE_EXPORT_OPTIONS_PRESET_FAILED,
                StudioPresetType.FaceAccessor => ErrorCode.DELETE_FACE_FILTERS_PRESET_FAILED,
                _ => throw new NotImplementedException(type.ToString())
            };
        }
    }
}
