/*
 * Shows the scenes of the currently selected project on the dashboard. Selecting a project links
 * the data source to that project's scene list in the dashboard data and refilters. Scene and
 * project add, update and delete events trigger a refilter only when they belong to the selected
 * project. The own-scenes-only preference toggles the "created by" metadata on the tiles and
 * refilters. The right-click menu offers rename and delete, governed by modifiability and
 * permission, plus copying the project id.
 */
using System.Collections.Generic;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.FilteredEventLists.Rules;
using Studio2.Scripts.Models;
using Studio2.Scripts.Models.Sources.ContextMenu;
using Studio2.Scripts.Utilities;
using Studio2.Scripts.Views;
using Studio2.Scripts.Views.DashboardView.UI;
using Studio2.Scripts.Views.ContextMenuView;
using StudioRuntimes.FileAPI.Dashboard;
using Jalvorix.Smartsuit.Studio;
using Assets.Studio2.Scripts.Views.UI.DashboardView.UI;

namespace Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard.Panels
{
    public class DashboardSingleProjectScenesPanel : DashboardBasePanel<DashboardSingleProjectPanelInstancer, DashboardTeamProjectScenesRule>
    {
        private RmpProject _selectedProject;
        private bool _canModifyDeleteProject;

        // Data source
        protected override ILinkedEventList DataSource { get; } = new LinkedEventList<RmpScene>();
        /// <summary>
        /// Sorting choices offered to the user for this panel.
        /// </summary>
        protected override List<SortingTypes> SortingOptions { get; } = new List<SortingTypes>() { SortingTypes.ByLastModifiedDate, SortingTypes.ByCreatedDate, SortingTypes.ByName };

        [StudioInject(StudioInjectionKey.DashboardAPI)]
        private readonly IDashboardAPI _dashboardAPI;
        protected override DashboardPanelsEnum PanelType => DashboardPanelsEnum.SingleProject;

        protected override void Awake()
        {
            // Set before base.Awake so the instancer rule runs without its maximum range from the
            // first initialization onward.
            InstancerRule.SetApplyMaxRange(false);
            base.Awake();
            _dashboardAPI.onSceneDeleted += DashboardAPI_onSceneDeleted;
            _dashboardAPI.onSceneAdded += DashboardAPI_onSceneAdded;
            _dashboardAPI.onSceneUpdated += DashboardAPI_onSceneUpdated;

            _dashboardAPI.onProjectAdded += DashboardAPI_onProjectAdded;
            _dashboardAPI.onProjectDeleted += DashboardAPI_onProjectDeleted;

            StudioRuntimeUnity.playerPrefs.showOwnScenesOnly.onValueChanged += ShowOwnScenesOnly_onValueChanged;

            StudioUIManager.config.selectedProject.onValueChanged += SelectedProject_OnValueChanged;

            // Initialize metadata tile value for existing entries
            foreach (DashboardSingleProjectPanelInstancer instancer in Instancers.Values)
            {
                instancer.SetMetadataToShow(ShowProjectName, ShowCreatedByName);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _dashboardAPI.onSceneDeleted -= DashboardAPI_onSceneDeleted;
            _dashboardAPI.onSceneAdded -= DashboardAPI_onSceneAdded;
            _dashboardAPI.onSceneUpdated -= DashboardAPI_onSceneUpdated;
            _dashboardAPI.onProjectAdded -= DashboardAPI_onProjectAdded;
            _dashboardAPI.onProjectDeleted -= DashboardAPI_onProjectDeleted;

            StudioRuntimeUnity.playerPrefs.showOwnScenesOnly.onValueChanged -= ShowOwnScenesOnly_onValueChanged;
            StudioUIManager.config.selectedProject.onValueChanged -= SelectedProject_OnValueChanged;
        }

        private void SelectedProject_OnValueChanged(object sender, RmpProject project)
        {
            // A null selection is ignored, so the panel keeps showing the previously selected
            // project.
            if (project == null)
                return;

            _selectedProject = project;
            // Permission is computed once per selection and reused by the context menu items.
            _canModifyDeleteProject = _dashboardAPI.CanModifyOrDeleteAsset(LoginAPI.user, _selectedProject);
            DataSource.LinkTo(_dashboardAPI.dashboardData.projectScenes[_selectedProject.project_id]);
            FilterDataAndRaise();
        }

        private void ShowOwnScenesOnly_onValueChanged(object sender, bool e)
        {
            // Update metadata tile value for existing entries
            foreach (DashboardSingleProjectPanelInstancer instancer in Instancers.Values)
            {
                instancer.SetMetadataToShow(ShowProjectName, ShowCreatedByName);
            }

            FilterDataAndRaise();
        }

        /// <summary>
        /// Every data event funnels through the id filter, so changes in other projects never cause
        /// a refilter.
        /// </summary>
        private void DashboardAPI_onSceneDeleted(object sender, RmpScene e) => FilterDataAndRaise(e.project_id);
        private void DashboardAPI_onSceneAdded(object sender, RmpScene e) => FilterDataAndRaise(e.project_id);
        private void DashboardAPI_onSceneUpdated(object sender, RmpScene e) => FilterDataAndRaise(e.project_id);
        private void DashboardAPI_onProjectDeleted(object sender, RmpProject e) => FilterDataAndRaise(e.project_id);
        private void DashboardAPI_onProjectAdded(object sender, RmpProject e) => FilterDataAndRaise(e.project_id);

        protected override void InitializeRightClickContextMenu(RightClickContextMenu menu)
        {
            // Rename and delete appear only for user-modifiable projects, and they are greyed out
            // when the user lacks permission.
            if (_selectedProject.IsUserModifiable())
            {
                menu.AddMenuItem(new ContextMenuItem(
                    label: "Rename project",
                    onClick: OpenProjectRenamePanel,
                    interactable: _canModifyDeleteProject
                ));

                menu.AddMenuItem(new ContextMenuItem(
                    label: "Delete project",
                    onClick: OpenDeleteConfirmation,
                    interactable: _canModifyDeleteProject
                ));
            }

            // The divider is added only when items precede it, so a non-modifiable project's menu
            // starts with the copy item.
            if (menu.HasEntries())
            {
                menu.AddDividerLine();
            }

            menu.AddMenuItem(new ContextMenuItem(
                label: "Copy project ID to clipboard",
                onClick: CopyProjectIdToClipboard
            ));
        }
        public override void NavigateBack()
        {
            StudioUIManager.uiContextManager.SetDashboardPanel(DashboardPanelsEnum.Projects);
        }

        private void FilterDataAndRaise(ProjectId projectId)
        {

            // Events that arrive before any project is selected are dropped.
            if (_selectedProject != null)
            {
                if (projectId == _selectedProject?.project_id)
                {

                    FilterDataAndRaise();
                }
            }
        }

        private void OpenProjectRenamePanel()
        {
            FloatingPanel.Get<CreateUpdateDashboardAssetPanel>(FloatingPanelIdentity.CREATE_UPDATE_DASHBOARD_ASSET_PANEL)
                .OpenCreateUpdateProjectPanel(ActionType.EDIT, LoginAPI.user, _selectedProject);
        }

        private void OpenDeleteConfirmation()
        {
            DashboardPresenter.instance.RequestRemoveProject(_selectedProject);
        }

        public string ProjectScenesCount => UiUtilities.SingularPluralCountText(EntriesCount, "scene");

        public override string EmptyStateText => "No scenes available";

        public override string TitleText => _selectedProject?.name;

        /// <summary>
        /// Reads as (modifiable ?? false) ? (canCreate ?? false) : false. For example, a modifiable
        /// project with no logged-in user gives false.
        /// </summary>
        public bool AllowNewScenes => _selectedProject?.IsUserModifiable() ?? false ? LoginAPI.user?.canCreate ?? false : false;

        /// <summary>
        /// The add tile replaces the empty list only, and only when the user may create scenes
        /// here.
        /// </summary>
        public bool ShowAddNewSceneTile => !HasEntries && AllowNewScenes;

        public bool ShowOwnScenesOnly => StudioRuntimeUnity.playerPrefs.showOwnScenesOnly.Value;

        /// <summary>
        /// When only the user's own scenes are listed, the creator name adds nothing and is hidden.
        /// </summary>
        public bool ShowCreatedByName => !ShowOwnScenesOnly;

        public bool ShowProjectName => false;

        public void OpenCreateNewScenePanel()
        {
            FloatingPanel.Get<CreateUpdateDashboardAssetPanel>(FloatingPanelIdentity.CREATE_UPDATE_DASHBOARD_ASSET_PANEL)
                .OpenCreateUpdateScenePanel(ActionType.CREATE, LoginAPI.user, null, _selectedProject.project_id?.Value);
        }

        public void ToggleShowOwnScenesOnly()
        {
            // Setting the value raises the preference's change event, which refreshes the tiles
            // and refilters through ShowOwnScenesOnly_onValueChanged. Save then persists it.
            StudioRuntimeUnity.playerPrefs.showOwnScenesOnly.Value = !StudioRuntimeUnity.playerPrefs.showOwnScenesOnly.Value;
            StudioRuntimeUnity.playerPrefs.Save();
        }

        public void CopyProjectIdToClipboard()
        {
            // Copies the raw id string, while the notification formats the id object itself.
            UnityEngine.GUIUtility.systemCopyBuffer = _selectedProject.project_id?.Value;
            Entities.Persistence.Notifications.NotificationSystem.Log($"Project ID ({_selectedProject.project_id}) copied to clipboard");
        }
    }
}
