/*
 * Runs the dashboard's projects panel, showing a window of projects that grows as the user
 * scrolls. The instancer rule starts capped at 20 projects and is raised by 5 whenever the view
 * nears the bottom, as long as more projects remain. The data source is linked to the dashboard
 * API's project list when dashboard data loads. Project add and delete events refilter the list
 * and raise a change. Toggling the own-scenes-only preference here only raises a change, while
 * each project entry recounts its own scenes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Views.UI.DashboardView.UI;
using Entities.Abstractions.Helper;
using GarmeDor.models;
using Jalvorix.Smartsuit.Studio;
using Serilog;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.FilteredEventLists.Rules;
using Studio2.Scripts.Models;
using Studio2.Scripts.Utilities;
using Studio2.Scripts.Views.ContextMenuView;
using Studio2.Scripts.Views.DashboardView.UI;
using StudioRuntimes.FileAPI.Dashboard;
using StudioRuntimes.Login;
using UnityEngine;
using UnityEngine.UI;
using ILogger = Serilog.ILogger;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard
{
    public class DashboardProjectManager : Panels.DashboardBasePanel<Panels.DashboardProjectsPanelInstancer, DashboardTeamProjectsRule>
    {
        [StudioInject(StudioInjectionKey.DashboardAPI)]
        private readonly IDashboardAPI _dashboardAPI;

        [StudioInject(StudioInjectionKey.ILoginAPI)]
        private readonly ILoginAPI _loginAPI;

        private readonly int _projectsInitiallyVisible = 20;
        private readonly int _projectsAddedOnScroll = 5;
        private ILogger _logger;

        protected override List<SortingTypes> SortingOptions { get; } = new List<SortingTypes>
        {
            SortingTypes.ByLastModifiedDate,
            SortingTypes.ByCreatedDate,
            SortingTypes.ByName,
        };

        protected override DashboardPanelsEnum PanelType => DashboardPanelsEnum.Projects;
        protected override ILinkedEventList DataSource { get; } = new LinkedEventList<RmpProject>();

        protected override void Awake()
        {
            // The cap is turned on and set to the initial 20 before the base Awake runs.
            InstancerRule.SetApplyMaxRange(true);
            InstancerRule.UpdateMaxRangeValue(_projectsInitiallyVisible);
            base.Awake();
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<DashboardProjectManager>().WithUnityContext(this);
            // Until this event fires, DataSource is not linked, so the panel lists no projects.
            _dashboardAPI.onDashboardDataLoaded += DashboardAPI_onDashboardDataLoaded;
            _dashboardAPI.onProjectAdded += DashboardAPI_onProjectAdded;
            _dashboardAPI.onProjectDeleted += DashboardAPI_onProjectDeleted;
            StudioRuntimeUnity.playerPrefs.showOwnScenesOnly.onValueChanged += ShowOwnScenesOnly_onValueChanged;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            _dashboardAPI.onDashboardDataLoaded -= DashboardAPI_onDashboardDataLoaded;
            _dashboardAPI.onProjectDeleted -= DashboardAPI_onProjectDeleted;
            _dashboardAPI.onProjectAdded -= DashboardAPI_onProjectAdded;
            StudioRuntimeUnity.playerPrefs.showOwnScenesOnly.onValueChanged -= ShowOwnScenesOnly_onValueChanged;
        }

        /// <summary>
        /// The projects panel has no back navigation.
        /// </summary>
        public override void NavigateBack()
        {
        }

        /// <summary>
        /// No panel-level context menu items are added.
        /// </summary>
        protected override void InitializeRightClickContextMenu(RightClickContextMenu menu)
        {
        }

        [ContextMenu("Reset Projects Shown")]
        private void ResetProjectsShown()
        {
            InstancerRule.UpdateMaxRangeValue(_projectsInitiallyVisible);
            FilterDataAndRaise();
            // In a Unity ScrollRect, a vertical position of 1 is the top.
            ActiveScrollRect.verticalNormalizedPosition = 1f;
            ActiveScrollRect.verticalScrollbar.gameObject.SetActive(true);

            //This ensures that if there are enough projects to fill a view, and the user tries to scroll in the empty space below,
            //a scrollbar appears in case new projects are added and a scrollbar is needed instantly.
            if (ActiveScrollRect.verticalScrollbar.size > 0.98f || ActiveScrollRect.verticalNormalizedPosition < 0.02f)
            {
                TryIncreaseProjectsShown();
            }
        }

        [ContextMenu("Increase Projects Shown")]
        private void TryIncreaseProjectsShown()
        {
            // Stops once the rule reports nothing beyond the current cap, so scrolling at the end
            // does not keep raising it.
            if (!InstancerRule.HasMoreProjectsToShow)
            {
                return;
            }
            // Example: a cap of 20 becomes 25.
            InstancerRule.UpdateMaxRangeValue(InstancerRule.MaxRangeValue + _projectsAddedOnScroll);
            FilterDataAndRaise();
        }

        private void DashboardAPI_onDashboardDataLoaded(object sender, EventArgs e)
        {
            // Relinked on every data load, then refiltered so the cap and sorting apply to the new
            // list.
            DataSource.LinkTo(_dashboardAPI.dashboardData.projects);
            FilterDataAndRaise();
        }

        private void ShowOwnScenesOnly_onValueChanged(object sender, bool showOwnScenesOnly)
        {
            // Entries handle their own recount, so the panel only raises a change to refresh its
            // bound values.
            RaiseOnValueChanged();
        }
        
        private void DashboardAPI_onProjectDeleted(object sender, RmpProject e)
        {
            FilterDataAndRaise();
        }

        private void DashboardAPI_onProjectAdded(object sender, RmpProject e)
        {
            FilterDataAndRaise();
        }

        public bool CanAddProject => _loginAPI.user?.canCreate ?? false;
        public bool ShowOwnScenesOnly => StudioRuntimeUnity.playerPrefs.showOwnScenesOnly.Value;
        /// <summary>
        /// Computed by running the rule's filter over the whole data source each time the property
        /// is read.
        /// </summary>
        public string ProjectsCount => UiUtilities.SingularPluralCountText(InstancerRule.FilterList((IEnumerable<RmpProject>)DataSource).Count(), "project");
        /// <summary>
        /// Null when the user can create, so no tooltip is shown. Otherwise the user's team role is
        /// shown.
        /// </summary>
        public string NewProjectTooltipText => CanAddProject ? null : $"Cannot create projects with team role '<b>{_loginAPI.user?.role}</b>'";

        public override string EmptyStateText => "No projects available";
        public override string TitleText => "Projects";

        public void OpenCreateNewProjectPanel()
        {
            FloatingPanel.Get<CreateUpdateDashboardAssetPanel>(FloatingPanelIdentity.CREATE_UPDATE_DASHBOARD_ASSET_PANEL)
                .OpenCreateUpdateProjectPanel(ActionType.CREATE, _loginAPI.user, null);
        }

        public void ToggleShowOwnScenesOnly()
        {
            // Flips and saves the preference. This panel and every project entry react through its
            // onValueChanged event.
            StudioRuntimeUnity.playerPrefs.showOwnScenesOnly.Value = !StudioRuntimeUnity.playerPrefs.showOwnScenesOnly.Value;
            StudioRuntimeUnity.playerPrefs.Save();
        }
        
        /// <summary>
        /// Called on each scroll change. Below 0.02, within 2% of the bottom, another batch is
        /// requested, and HasMoreProjectsToShow guards against going past the end.
        /// </summary>
        public void OnScrollRectValueChanged(Vector2 newPosition)
        {
            if (ActiveScrollRect.verticalNormalizedPosition < 0.02f)
            {
                TryIncreaseProjectsShown();
            }
        }
    }
}
