using System;
using System.Collections.Generic;
using Assets.Studio2.Scripts.Views.LibraryView.CartView;
using JalvorixSession;
using JalvorixSession.models;
using UnityEngine;

namespace Studio2.Scripts.Views.LibraryView
{
    /// <summary>
    /// Team library variant of LibraryUiManager. It refreshes search results when team data or
    /// purchases change.
    /// </summary>
    public class TeamLibraryUIManager : LibraryUiManager
    {
        protected override void Awake()
        {
            base.Awake();

            MotionLibraryManager.onTeamLibraryDataUpdated += MotionLibraryManager_onTeamLibraryDataUpdated;
            MotionLibraryManager.onTeamPurchaseCompleted += MotionLibraryManager_onTeamPurchaseCompleted;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            MotionLibraryManager.onTeamLibraryDataUpdated -= MotionLibraryManager_onTeamLibraryDataUpdated;
            MotionLibraryManager.onTeamPurchaseCompleted -= MotionLibraryManager_onTeamPurchaseCompleted;
        }

        protected override LibraryType GetLibraryType()
        {
            return LibraryType.Team;
        }

        protected override LibraryViews GetInitialPanelView()
        {
            // The team library starts directly on search results and has no dashboard screen.
            return LibraryViews.SearchResults;
        }

        protected override LibraryViews GetCurrentPanelView()
        {
            return StudioUIManager.uiContextManager.selectedTeamLibraryScreen.Value;
        }

        protected override void SetPanelView(LibraryViews view)
        {
            StudioUIManager.uiContextManager.SetTeamLibraryScreen(view);
        }

        protected override string GetMixpanelTypeText()
        {
            return "team_library_asset";
        }

        /// <summary>
        /// Event handlers must return void, so the code that raised the event does not wait for the
        /// repeated search.
        /// </summary>
        private async void MotionLibraryManager_onTeamLibraryDataUpdated(object? sender, EventArgs e)
        {
            // A library data update occurred, so we need to repeat the last search to update the results and do the processing that needs to be done when
            // displaying new results (extracting the generated thumbnails, etc)
            if (GetCurrentPanelView() == LibraryViews.SearchResults)
            {
                await librarySearchController.RepeatLastSearch(0);
            }
        }

        private async void MotionLibraryManager_onTeamPurchaseCompleted(object sender, List<MotionLibraryAssetViewData> e)
        {
            // If a purchase was completed, we need to repeat the last search to update the results
            if (GetCurrentPanelView() == LibraryViews.SearchResults)
            {
                await librarySearchController.RepeatLastSearch(0);
            }
        }
    }
}
