/*
 * Specializes the shared library UI for the motion library: it reports the Motion library type,
 * opens on the motion dashboard, and keeps the current panel in the studio UI context. The
 * dashboard's text, category, publisher and all-results requests are routed into the base class's
 * search methods. The cart's full-screen request goes to the base class's view method. Handlers
 * are attached in Awake and removed in OnDestroy in matching pairs, each after its base call.
 */
#nullable enable
using System.Collections.Generic;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Views.LibraryView.CartView;
using JalvorixSession;
using JalvorixSession.models;
using GarmeDor.models;
using Studio2.Scripts.Views.LibraryView.DashboardView;
using Studio2.Scripts.Views.LibraryView.Search;
using Studio2.Scripts.Views.LibraryView.TileManagement;
using UnityEngine;

namespace Studio2.Scripts.Views.LibraryView
{
    public class MotionLibraryUIManager : LibraryUiManager
    {
        [SerializeField]
        private MotionLibraryDashboardUIManager dashboardUIManager = null!;

        protected override void Awake()
        {
            base.Awake();

            dashboardUIManager.onTextSearchRequested += DashboardUIManager_onTextSearchRequested;
            dashboardUIManager.onCategorySearchRequested += DashboardUIManager_onCategorySearchRequested;
            dashboardUIManager.onPublisherSearchRequested += DashboardUIManager_onPublisherSearchRequested;
            dashboardUIManager.onSearchForAllResults += DashboardUIManager_onSearchForAllResults;

            // CartItemsManager's event is static, so this subscription would keep a destroyed
            // instance reachable if the removal in OnDestroy did not run.
            CartItemsManager.onFullScreenViewRequested += CartItemsManager_onFullScreenViewRequested;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            dashboardUIManager.onTextSearchRequested -= DashboardUIManager_onTextSearchRequested;
            dashboardUIManager.onCategorySearchRequested -= DashboardUIManager_onCategorySearchRequested;
            dashboardUIManager.onPublisherSearchRequested -= DashboardUIManager_onPublisherSearchRequested;
            dashboardUIManager.onSearchForAllResults -= DashboardUIManager_onSearchForAllResults;

            CartItemsManager.onFullScreenViewRequested -= CartItemsManager_onFullScreenViewRequested;
        }

        protected override async Task InitializeSubPages()
        {
            await base.InitializeSubPages();

            // Runs after the base sub-pages are set up, so librarySearchController is ready to
            // hand to the dashboard.
            dashboardUIManager.Initialize(librarySearchController);
        }


        protected override LibraryType GetLibraryType()
        {
            return LibraryType.Motion;
        }

        protected override LibraryViews GetInitialPanelView()
        {
            return LibraryViews.MotionLibraryDashboard;
        }

        protected override LibraryViews GetCurrentPanelView()
        {
            // The panel state lives in the shared UI context rather than in a field here, so reads
            // always reflect the context's current screen.
            return StudioUIManager.uiContextManager.selectedMotionLibraryScreen.Value;
        }

        protected override void SetPanelView(LibraryViews view)
        {
            StudioUIManager.uiContextManager.SetMotionLibraryScreen(view);
        }

        protected override string GetMixpanelTypeText()
        {
            // Asset type label for this library, distinct from the team library's
            // "team_library_asset".
            return "motion_library_asset";
        }

        /// <summary>
        /// Return here all the tilesManagers managed by this UiManager
        /// </summary>
        protected override List<MotionLibraryTilesManager> GetTilesManagers()
        {
            // The dashboard owns its own tiles manager. Appending it to the base list includes it
            // wherever the base class walks all managers.
            var managers = base.GetTilesManagers();
            managers.Add(dashboardUIManager.GetTilesManager());
            return managers;
        }

        protected override void ResetSearchText()
        {
            base.ResetSearchText();

            // The dashboard has its own search text, which is cleared together with the base one.
            dashboardUIManager.ResetSearchText();
        }

        /// <summary>
        /// async void because the event signature returns void. The sender cannot await the search,
        /// and an exception from it surfaces on the synchronization context rather than where the
        /// event was raised.
        /// </summary>
        private async void DashboardUIManager_onTextSearchRequested(object? sender, SearchBarEventArgs args)
        {
            await OnTextSearchRequested(args);
        }

        private async void DashboardUIManager_onCategorySearchRequested(object? sender, string category)
        {
            await OnCategorySearchRequested(category);
        }

        private async void DashboardUIManager_onPublisherSearchRequested(object? sender, RmpOrganization organization)
        {
            await OnPublisherSearchRequested(organization);
        }

        private void DashboardUIManager_onSearchForAllResults(object? sender, System.EventArgs e)
        {
            SearchForAllResults();
        }

        private void CartItemsManager_onFullScreenViewRequested(object? sender, MotionLibraryAssetViewData asset)
        {
            OpenAssetInFullScreenView(asset);
        }
    }
}
