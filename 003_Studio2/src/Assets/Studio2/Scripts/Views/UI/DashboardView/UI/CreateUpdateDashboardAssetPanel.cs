/*
 * Popup panel that creates, copies or renames dashboard projects and scenes. A caller picks the
 * mode with OpenCreateUpdateScenePanel or OpenCreateUpdateProjectPanel, which store the user,
 * action, asset type and source asset before opening; OnPanelOpen then reads that state to fill
 * the name field, hook both Enter shortcuts, build the creator and parent option lists and choose
 * default selections. The public text and visibility properties are computed on each read from
 * that shared state, and each setter ends with RaiseOnValueChanged. CreateOrUpdate checks
 * ErrorMessage, dispatches to the create, copy or rename path, shows any failure in an error popup
 * and then closes the panel, and OnPanelClose resets selections and releases shortcut
 * subscriptions.
 */
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Models.Sources;
using Assets.Studio2.Scripts.UI.Dropdowns.GenericDropdown;
using Entities.Abstractions.Generics;
using Entities.Abstractions.Helper;
using JalvorixSession.models;
using GarmeDor;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using Jalvorix.Smartsuit.Studio;
using Serilog;
using ILogger = Serilog.ILogger;
using StudioRuntimes;
using StudioRuntimes.FileAPI.Dashboard;
using StudioRuntimes.FileAPI.Team;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Exceptions;
using Studio2.Scripts.FilteredEventLists.Rules;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Managers.ShortcutsManager.DataStructures;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Views.DashboardView.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.UI.DashboardView.UI
{
    public class CreateUpdateDashboardAssetPanel : PopupFloatingPanelSerializedProperty
    {
        public override FloatingPanelIdentity Identity { get; } = FloatingPanelIdentity.CREATE_UPDATE_DASHBOARD_ASSET_PANEL;

        [SerializeField] private TMP_InputField nameInputField;
        [SerializeField] private GenericDropdownField creatorSelectionDropdownField;
        [SerializeField] private GenericDropdownField parentSelectionDropdownField;

        /// <summary>
        /// True whenever no source asset was passed, so it is false for COPY as well as EDIT, since
        /// both carry the asset being copied or renamed.
        /// </summary>
        public bool CreatingNewAsset => _sourceAsset == null;
        /// <summary>
        /// ErrorMessage is recomputed from the live name field on every read, so this flag always
        /// reflects the current input; CreateOrUpdate refuses to run while it is true.
        /// </summary>
        public bool HasError => !string.IsNullOrWhiteSpace(ErrorMessage);
        public bool ShowCreatorSelection { get; private set; }
        public bool ShowParentSelection { get; private set; }
        public bool IsLoading { get; private set; } = false;

        public string TitleText => GetTitleText();
        public string SelectedCreatorName => _selectedCreator?.Name;
        public string ParentContainerText => GetParentLabelText();
        public string SelectedParentName => _selectedParent?.Name;
        public string SaveButtonText => GetSaveButtonText();
        public string LoadingStatusText { get; private set; }
        public string ErrorMessage => GetErrorMessage();

        /// <summary>
        /// Both lists are cleared and refilled on every open and handed to the dropdowns only when
        /// one asks to open, so they always show the data as it was at open time.
        /// </summary>
        private readonly EventList<GenericDropdownOption> _creatorsList = new EventList<GenericDropdownOption>();
        private readonly EventList<GenericDropdownOption> _parentsList = new EventList<GenericDropdownOption>();

        /// <summary>
        /// These four fields are written by the Open methods before OpenFloatingPanel, and
        /// OnPanelOpen and the getters read them, so they must be set first.
        /// </summary>
        private ActionType _actionType;
        private DashboardAssetTypes _assetType;
        private RmpAssetBase _sourceAsset;
        private StudioUser _currentUser;

        private GenericDropdownOption _selectedCreator;
        private GenericDropdownOption _selectedParent;

        /// <summary>
        /// Filled in OnPanelOpen and unsubscribed and cleared in OnPanelClose, so reopening the
        /// panel does not stack extra Enter handlers.
        /// </summary>
        private readonly List<ShortcutSubscriptionToken> _shortcutsSubscriptionTokens = new List<ShortcutSubscriptionToken>();

        /// <summary>
        /// COPY counts as a create here, so GetErrorMessage applies the team-role check to copies
        /// as well as to new assets.
        /// </summary>
        private bool _isCreateAction => _actionType == ActionType.CREATE || _actionType == ActionType.COPY;

        [StudioInject(StudioInjectionKey.DashboardAPI)] private readonly IDashboardAPI _dashboardAPI;
        [StudioInject(StudioInjectionKey.TeamAPI)] private readonly ITeamAPI _teamAPI;
        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)] private readonly IStudioMixPanelTrackingManager _mixPanelTrackingManager;

        private ILogger _logger;
        private DashboardTeamProjectsRule _dashboardTeamProjectsRule;

        protected override void Awake()
        {
            base.Awake();
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<CreateUpdateDashboardAssetPanel>().WithUnityContext(this);

            // The rule is built once per component: it keeps only projects the user may modify and
            // sorts them by name, and SetCurrentUser later tells it which user to check against.
            _dashboardTeamProjectsRule = new DashboardTeamProjectsRule();
            _dashboardTeamProjectsRule.SetOnlyUserModifiable(true);
            _dashboardTeamProjectsRule.SetSortingOption(new SortingOption(SortingTypes.ByName, true));

            // Dropdown handlers live for the whole component lifetime, from Awake until OnDestroy,
            // not per open and close cycle.
            creatorSelectionDropdownField.onDropdownOpenRequest += CreatorSelectionDropdownField_onDropdownOpenRequest;
            creatorSelectionDropdownField.onDropdownOptionSelected += CreatorSelectionDropdownField_onDropdownOptionSelected;

            parentSelectionDropdownField.onDropdownOpenRequest += ParentSelectionDropdownField_onDropdownOpenRequest;
            parentSelectionDropdownField.onDropdownOptionSelected += ParentSelectionDropdownField_onDropdownOptionSelected;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            creatorSelectionDropdownField.onDropdownOpenRequest -= CreatorSelectionDropdownField_onDropdownOpenRequest;
            creatorSelectionDropdownField.onDropdownOptionSelected -= CreatorSelectionDropdownField_onDropdownOptionSelected;

            parentSelectionDropdownField.onDropdownOpenRequest -= ParentSelectionDropdownField_onDropdownOpenRequest;
            parentSelectionDropdownField.onDropdownOptionSelected -= ParentSelectionDropdownField_onDropdownOptionSelected;
        }

        protected override void OnPanelOpen()
        {
            base.OnPanelOpen();

            // Set name of asset
            nameInputField.text = CreatingNewAsset ? "" : _sourceAsset.name;
            // The switch overwrites the value set on the line above for all three action types;
            // COPY and EDIT read _sourceAsset, so they need a source asset. For example, copying a
            // scene named "Intro" prefills "Intro (copy)".
            switch (_actionType)
            {
                case ActionType.CREATE:
                    nameInputField.text = "";
                    break;
                case ActionType.COPY:
                    nameInputField.text = _sourceAsset.name + " (copy)";
                    break;
                case ActionType.EDIT:
                    nameInputField.text = _sourceAsset.name;
                    break;
            }
            nameInputField.Select();

            // A new listener is added on every open; OnPanelClose removes all listeners on this
            // field, which keeps them from piling up across opens.
            nameInputField.onValueChanged.AddListener(a => RaiseOnValueChanged());

            // Both Enter keys call CreateOrUpdate, which checks HasError itself, so an empty name
            // is ignored rather than submitted.
            _shortcutsSubscriptionTokens.Add(StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("submit-enter", CreateOrUpdate));
            _shortcutsSubscriptionTokens.Add(StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("submit-numpad-enter", CreateOrUpdate));

            // The creator list is built first because it needs _currentUser; the final call
            // refreshes once after all derived values are settled.
            InitializeCreatorSelection();
            InitializeParentSelection();
            RaiseOnValueChanged();
        }

        protected override void OnPanelClose()
        {
            base.OnPanelClose();
            // Clearing the loading flag here changes nothing if it was not set, since SetIsLoading
            // returns early when the value is unchanged.
            SetIsLoading(false);
            ShowCreatorSelection = false;
            ShowParentSelection = false;

            // Clearing the selections means a preselected parent from OpenCreateUpdateScenePanel
            // applies only to the open that follows it.
            _selectedCreator = null;
            _selectedParent = null;
            nameInputField.onValueChanged.RemoveAllListeners();

            StudioRuntimeUnity.shortcutsManager.UnsubscribeFrom(_shortcutsSubscriptionTokens);
            _shortcutsSubscriptionTokens.Clear();
        }

        private void CreatorSelectionDropdownField_onDropdownOpenRequest(object sender, EventArgs e)
        {
            // The dropdown gets the current list and selection each time it is opened, so
            // selections made in code are reflected too.
            creatorSelectionDropdownField.InitializeDropdown(_creatorsList, _selectedCreator);
        }

        private void CreatorSelectionDropdownField_onDropdownOptionSelected(object sender, GenericDropdownOption selectedOption)
        {
            SetSelectedCreator(selectedOption);
        }

        private void ParentSelectionDropdownField_onDropdownOpenRequest(object sender, EventArgs e)
        {
            parentSelectionDropdownField.InitializeDropdown(_parentsList, _selectedParent);
        }

        private void ParentSelectionDropdownField_onDropdownOptionSelected(object sender, GenericDropdownOption selectedOption)
        {
            SetSelectedParent(selectedOption);
        }

        /// <summary>
        /// _assetType must be assigned before SetSelectedParent, because the string overload only
        /// resolves a project name when the type is SCENE.
        /// </summary>
        public void OpenCreateUpdateScenePanel(ActionType actionType, StudioUser user, RmpScene sourceScene = null, string parentId = null)
        {
            SetCurrentUser(user);
            _actionType = actionType;
            _assetType = DashboardAssetTypes.SCENE;
            _sourceAsset = sourceScene;
            // A preselected parent makes InitializeParentSelection skip the default choice and,
            // for CREATE, hides the parent dropdown. It is also written to player prefs as this
            // team's last project.
            if (!string.IsNullOrWhiteSpace(parentId))
            {
                SetSelectedParent(parentId);
            }
            OpenFloatingPanel();
        }

        /// <summary>
        /// Projects have no parent, so for this path the parent list stays empty and the parent
        /// dropdown is hidden.
        /// </summary>
        public void OpenCreateUpdateProjectPanel(ActionType actionType, StudioUser user, RmpProject sourceProject = null)
        {
            SetCurrentUser(user);
            _actionType = actionType;
            _assetType = DashboardAssetTypes.PROJECT;
            _sourceAsset = sourceProject;
            OpenFloatingPanel();
        }

        /// <summary>
        /// Passing the user to the rule makes FilterList judge modifiability for this user when the
        /// parent list is built.
        /// </summary>
        private void SetCurrentUser(StudioUser user)
        {
            _currentUser = user;
            _dashboardTeamProjectsRule.UpdateUser(user);
            RaiseOnValueChanged();
        }

        private void InitializeParentSelection()
        {
            // The list is only filled for scenes; for projects it stays empty.
            _parentsList.Clear();
            if (_assetType == DashboardAssetTypes.SCENE)
            {
                // Each option's ObjectId is the project id string, or null when the project has no
                // id.
                var projects = _dashboardTeamProjectsRule.FilterList(_dashboardAPI.dashboardData.projects);
                var sortedProjects = _dashboardTeamProjectsRule.SortList(projects);
                foreach (var project in sortedProjects)
                {
                    _parentsList.Add(new GenericDropdownOption(project.name, project.project_id?.Value));
                }
            }

            ShowParentSelection = ShouldShowParentSelection();

            // If no preselected parent, choose one and set it as parent
            if (string.IsNullOrWhiteSpace(SelectedParentName))
            {
                SetDefaultParentSelection();
            }
        }

        // If a source scene is given, its project is used as parent if the user has access.
        // Otherwise the checks are:
        // 1. Check if the user has a team project selected and use it as parent
        // 2. As last option use the first available project in the list
        private void SetDefaultParentSelection()
        {
            // For a copied or renamed scene only its own project is tried; if that project is not
            // user-modifiable the method returns with no parent selected and the player-prefs and
            // first-entry fallbacks are not used.
            if (_sourceAsset is RmpScene scene)
            {
                var project = _dashboardAPI.GetProjectFromId(scene.project_id, userModifiable: true);
                if (project?.IsUserModifiable() == true)
                {
                    SetSelectedParent(project.project_id?.Value);
                    return;
                }
            }
            else
            {
                // If this team has no stored entry, TryGetValue leaves the id as null before the
                // lookup below.
                StudioRuntimeUnity.playerPrefs.lastSelectedProjectIdByTeamId.TryGetValue(_teamAPI.selectedTeamId, out var selectedTeamProjectId);
                if (_dashboardAPI.TryGetProjectFromId(selectedTeamProjectId, out _, userModifiable: true))
                {
                    SetSelectedParent(selectedTeamProjectId?.Value);
                    return;
                }

                // Falls back to the first entry of the filtered, sorted list; for projects the
                // list is empty, so nothing is selected.
                if (_parentsList.Count > 0)
                {
                    // This goes through SetSelectedParent, so the fallback project is also saved
                    // as the team's last selection.
                    SetSelectedParent(_parentsList[0]);
                }
            }
        }

        private void InitializeCreatorSelection()
        {
            _creatorsList.Clear();

            // Every team member becomes an option whose ObjectId is the user id string.
            foreach (var user in _teamAPI.teamData.teamMembers)
            {
                _creatorsList.Add(new GenericDropdownOption(user.displayName, user.userId?.Value));
            }
            // Preselects the current user, so _currentUser must already be set; the display name
            // comes from GetTeamUsernameById.
            SetSelectedCreator(_currentUser.userId);

            // Evaluated after the list is filled because ShouldShowCreatorSelection checks its
            // count.
            ShowCreatorSelection = ShouldShowCreatorSelection();
        }

        /// <summary>
        /// Builds a project or a scene from the name field; for a scene it creates it and then
        /// opens it. Other asset types throw, which CreateOrUpdate reports as a generic failure.
        /// </summary>
        private async Task CreateAsset()
        {
            switch (_assetType)
            {
                case DashboardAssetTypes.PROJECT:
                    SetIsLoading(true, "Creating project");
                    await CreateProject(nameInputField.text);
                    break;
                case DashboardAssetTypes.SCENE:
                    SetIsLoading(true, "Creating scene");
                    // No selected parent yields a null project id, which CreateScene replaces with
                    // a usable project.
                    var projectId = _selectedParent?.ObjectId != null ? ProjectId.FromString(_selectedParent.ObjectId) : null;
                    var scene = await CreateScene(nameInputField.text, projectId);
                    await StudioRuntimeUnity.OpenScene(scene, SceneOpenSources.NEW_SCENE, false);
                    break;
                default:
                    throw new NotImplementedException($"No asset create functionality implemented for type {_assetType}");
            }
        }

        /// <summary>
        /// Registers a progress task with the dashboard API for the whole call and always reports
        /// it complete and removes it in finally, even on failure. A missing or non-modifiable
        /// project id is replaced by the user's first valid project, or by a new default project
        /// created through CreateProject(null), which adds its own progress task and selects that
        /// project. A Forbidden API result becomes INSUFFICIENT_ROLE and any other failure becomes
        /// CREATE_SCENE_FAILED.
        /// </summary>
        public async Task<RmpScene> CreateScene(string sceneName, ProjectId projectId)
        {
            RmpScene newScene = null;
            var createSceneProgressor = new StudioRuntimeTask("Creating scene", StudioRuntimeTaskId.CREATE_SCENE);
            _dashboardAPI.progressors.Add(createSceneProgressor);

            try
            {
                if (projectId == null || _dashboardAPI.GetProjectFromId(projectId, userModifiable: true)?.IsUserModifiable() != true)
                {
                    if (!_dashboardAPI.TryGetFirstValidProject(_currentUser.userId, out var project))
                    {
                        // no valid project exist yet, create new one
                        project = await CreateProject(null);
                    }
                    projectId = project.project_id;
                }

                newScene = await _dashboardAPI.CreateScene(_teamAPI.selectedTeamId, projectId, sceneName, progressor: createSceneProgressor);
                _mixPanelTrackingManager.TrackDashboardSceneCreated();
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to create scene in {TeamID}", _teamAPI.selectedTeamId);
                if (e is ApiException apiE && apiE.Result == ApiException.ApiResult.Forbidden)
                {
                    throw new ErrorCodeException(ErrorCode.INSUFFICIENT_ROLE, apiE);
                }
                throw new ErrorCodeException(ErrorCode.CREATE_SCENE_FAILED, e);
            }
            finally
            {
                createSceneProgressor.Report(1.0f);
                _dashboardAPI.progressors.Remove(createSceneProgressor);
            }

            return newScene;
        }

        /// <summary>
        /// A null or whitespace name creates the team's default project for the current user;
        /// otherwise a project with the given name is created. The new project is then selected in
        /// the UI and tracked. Progress handling and error mapping follow CreateScene, with
        /// CREATE_PROJECT_FAILED as the general code.
        /// </summary>
        public async Task<RmpProject> CreateProject(string projectName)
        {
            RmpProject newProject = null;
            var createSceneProgressor = new StudioRuntimeTask("Creating project", StudioRuntimeTaskId.CREATE_PROJECT);
            _dashboardAPI.progressors.Add(createSceneProgressor);

            try
            {
                if (string.IsNullOrWhiteSpace(projectName))
                {
                    newProject = await _dashboardAPI.CreateDefaultProject(_teamAPI.selectedTeamId, _currentUser, progressor: createSceneProgressor);
                }
                else
                {
                    newProject = await _dashboardAPI.CreateProject(_teamAPI.selectedTeamId, projectName, progressor: createSceneProgressor);
                }

                StudioUIManager.SelectProject(newProject);
                _mixPanelTrackingManager.TrackDashboardProjectCreated();
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to create project in {TeamID}", _teamAPI.selectedTeamId);
                if (e is ApiException apiE && apiE.Result == ApiException.ApiResult.Forbidden)
                {
                    throw new ErrorCodeException(ErrorCode.INSUFFICIENT_ROLE, apiE);
                }
                throw new ErrorCodeException(ErrorCode.CREATE_PROJECT_FAILED, e);
            }
            finally
            {
                createSceneProgressor.Report(1.0f);
                _dashboardAPI.progressors.Remove(createSceneProgressor);
            }

            return newProject;
        }

        /// <summary>
        /// Copying is only supported for scenes; a missing parent or creator selection passes null
        /// for that destination to CopyScene.
        /// </summary>
        private async Task CopyAsset()
        {
            if (_sourceAsset is RmpScene sceneToCopy)
            {
                SetIsLoading(true, "Copying scene");
                var destProjectId = _selectedParent?.ObjectId != null ? ProjectId.FromString(_selectedParent.ObjectId) : null;
                var destUserId = _selectedCreator?.ObjectId != null ? UserId.FromString(_selectedCreator.ObjectId) : null;
                await StudioRuntimeUnity.CopyScene(nameInputField.text, sceneToCopy, destProjectId, destUserId);
            }
            else
            {
                throw new NotImplementedException("No asset copy functionality implemented for _sourceAsset with type " + _sourceAsset.GetType().Name);
            }
        }

        /// <summary>
        /// Chooses the rename call by the runtime type of the source asset and sets the matching
        /// loading text first.
        /// </summary>
        private async Task RenameAsset()
        {
            if (_sourceAsset is RmpProject projectToRename)
            {
                SetIsLoading(true, "Renaming project");
                await RenameProject(projectToRename, nameInputField.text);
            }
            else if (_sourceAsset is RmpScene sceneToRename)
            {
                SetIsLoading(true, "Renaming scene");
                await RenameScene(sceneToRename, nameInputField.text);
            }
            else
            {
                throw new NotImplementedException("No asset rename functionality implemented for _sourceAsset with type " + _sourceAsset.GetType().Name);
            }
        }

        public async Task RenameScene(RmpScene scene, string newName)
        {
            try
            {
                // Task.Run queues the API call on the thread pool; the tracking event is only sent
                // after it completes without throwing.
                await Task.Run(async () =>
                {
                    await _dashboardAPI.RenameScene(scene, newName);
                });
                _mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.SCENE_RENAMED);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to rename scene ID {Scene}", scene.scene_id);
                if (e is ApiException apiE && apiE.Result == ApiException.ApiResult.Forbidden)
                {
                    throw new ErrorCodeException(ErrorCode.INSUFFICIENT_ROLE, apiE);
                }
                throw new ErrorCodeException(ErrorCode.UPDATE_SCENE_FAILED, e);
            }
        }

        /// <summary>
        /// Unlike RenameScene, the API call is awaited directly. Errors map to INSUFFICIENT_ROLE
        /// for Forbidden and UPDATE_PROJECT_FAILED otherwise.
        /// </summary>
        public async Task RenameProject(RmpProject project, string newName)
        {
            try
            {
                await _dashboardAPI.RenameProject(project, newName);
                _mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.PROJECT_RENAMED);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to rename project ID {Project}", project.project_id);
                if (e is ApiException apiE && apiE.Result == ApiException.ApiResult.Forbidden)
                {
                    throw new ErrorCodeException(ErrorCode.INSUFFICIENT_ROLE, apiE);
                }
                throw new ErrorCodeException(ErrorCode.UPDATE_PROJECT_FAILED, e);
            }
        }

        private void SetSelectedCreator(UserId userId)
        {
            // The option's label is looked up from the team by id, and its ObjectId is the id
            // string, or null for a null id.
            SetSelectedCreator(new GenericDropdownOption(_teamAPI.GetTeamUsernameById(userId), userId?.Value));
        }

        private void SetSelectedCreator(GenericDropdownOption selection)
        {
            _selectedCreator = selection;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// A project name is only looked up for scenes; with any other asset type a non-empty id
        /// still gets an empty label.
        /// </summary>
        private void SetSelectedParent(string parentId)
        {
            var parentName = "";
            if (string.IsNullOrWhiteSpace(parentId))
            {
                parentName = "";
            }
            else if (_assetType == DashboardAssetTypes.SCENE)
            {
                parentName = _dashboardAPI.GetProjectNameFromId(ProjectId.FromString(parentId));
            }

            SetSelectedParent(new GenericDropdownOption(parentName, parentId));
        }

        /// <summary>
        /// Whenever saveSelection is true and the option has an id, that id is stored as the team's
        /// last selected project and saved at once, which SetDefaultParentSelection reads on a
        /// later open.
        /// </summary>
        private void SetSelectedParent(GenericDropdownOption selection, bool saveSelection = true)
        {
            _selectedParent = selection;
            if (saveSelection)
            {
                if (_selectedParent?.ObjectId != null)
                {
                    StudioRuntimeUnity.playerPrefs.lastSelectedProjectIdByTeamId[_teamAPI.selectedTeamId] = ProjectId.FromString(_selectedParent.ObjectId);
                    StudioRuntimeUnity.playerPrefs.Save();
                }
            }
            RaiseOnValueChanged();
        }

        private void SetIsLoading(bool isLoading, string loadingStatusText = null)
        {
            // Because of this early return, calling with true while already loading does not
            // replace the status text; for example the status set by CreateAsset stays while a
            // nested call runs.
            if (IsLoading == isLoading) return;
            IsLoading = isLoading;
            LoadingStatusText = loadingStatusText;

            RaiseOnValueChanged();
        }

        /// <summary>
        /// For example, COPY with SCENE gives "Copy scene"; an action outside the three cases
        /// leaves an empty prefix, giving " scene".
        /// </summary>
        private string GetTitleText()
        {
            var prefixText = "";

            switch (_actionType)
            {
                case ActionType.CREATE:
                    prefixText = "Create new";
                    break;
                case ActionType.COPY:
                    prefixText = "Copy";
                    break;
                case ActionType.EDIT:
                    prefixText = "Rename";
                    break;
            }

            return prefixText + " " + _assetType.ToString().ToLowerInvariant();
        }

        private string GetSaveButtonText()
        {
            switch (_actionType)
            {
                case ActionType.CREATE:
                    return "Create";
                case ActionType.COPY:
                    return "Copy";
                case ActionType.EDIT:
                    return "Save";
                default:
                    return "Create";
            }
        }

        /// <summary>
        /// Checks run in order: EDIT always hides, an empty list hides, and CREATE with a parent
        /// already chosen hides; COPY shows whenever there are projects.
        /// </summary>
        private bool ShouldShowParentSelection()
        {
            if (_actionType == ActionType.EDIT)
            {
                // parent selection is not allowed for rename
                return false;
            }
            if (_parentsList.Count == 0)
            {
                // no project to select
                return false;
            }
            if (_actionType == ActionType.CREATE && !string.IsNullOrWhiteSpace(SelectedParentName))
            {
                // parent is already selected
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only a scene copy with at least one team member offers a choice of creator.
        /// </summary>
        private bool ShouldShowCreatorSelection()
        {
            if (_actionType != ActionType.COPY || _assetType != DashboardAssetTypes.SCENE)
            {
                // only allowed for scene copy
                return false;
            }
            if (_creatorsList.Count == 0)
            {
                // no creators to select
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only scenes have a parent container, so projects get an empty label.
        /// </summary>
        private string GetParentLabelText()
        {
            if (_assetType == DashboardAssetTypes.SCENE)
            {
                return "Create in project";
            }

            return "";
        }

        /// <summary>
        /// The name check comes first; the role check only applies to create and copy, and a null
        /// user yields no role message because the null-conditional comparison is false.
        /// </summary>
        private string GetErrorMessage()
        {
            var nameInput = !string.IsNullOrWhiteSpace(nameInputField.text);

            if (!nameInput)
                return "Please enter a name";

            if (_isCreateAction)
            {
                if (_currentUser?.canCreate == false)
                    return $"You cannot create content with the team role <b>{_currentUser.role}</b>";
            }

            return null;
        }

        /// <summary>
        /// async void, so every exception is handled inside; each path sets its own loading text.
        /// The finally block always clears loading and closes the panel, including after an error
        /// popup is shown.
        /// </summary>
        public async void CreateOrUpdate()
        {
            if (HasError)
                return;

            try
            {
                switch (_actionType)
                {
                    case ActionType.CREATE:
                        await CreateAsset();
                        break;

                    case ActionType.COPY:
                        await CopyAsset();
                        break;

                    case ActionType.EDIT:
                        await RenameAsset();
                        break;
                }
            }
            catch (ErrorCodeException errorCodeException)
            {
                ErrorPopupPanel.ShowMessage(errorCodeException, transform);
            }
            catch (Exception e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.CREATE_UPDATE_ASSET_FAILED, e, transform);
            }
            finally
            {
                SetIsLoading(false);
                CloseFloatingPanel();
            }
        }
    }
}
