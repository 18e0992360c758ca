/*
 * Instantiates entries for syncing scenes and wires each one to dashboard and tracking services.
 * Each new entry gets its scene name looked up from its project and scene ids. Its sync failures
 * are reported to the tracking manager. Initialize has to run before entries are created, since
 * OnEntryToBeCreated uses both services. Toggling the show-own-scenes-only preference re-filters
 * the data source.
 */
using Studio2.Scripts.Managers;
using Studio2.Scripts.Models;
using StudioRuntimes.FileAPI.Dashboard;
using StudioRuntimes.Syncing;

namespace Studio2.Scripts.Views.HeaderView.SyncingItemsInstancing {
    public class SceneSyncingScenesManager : EntryGenericInstancer<SceneSyncingSceneEntry> {
        IDashboardAPI dashboardAPI;
        IStudioMixPanelTrackingManager mixPanelTrackingManager;

        protected override void Awake() {
            base.Awake();
            StudioRuntimeUnity.playerPrefs.showOwnScenesOnly.onValueChanged +=
                ShowOwnScenesOnly_onValueChanged;
        }

        protected override void OnDestroy() {
            base.OnDestroy();
            StudioRuntimeUnity.playerPrefs.showOwnScenesOnly.onValueChanged -=
                ShowOwnScenesOnly_onValueChanged;
        }

        public void Initialize(IDashboardAPI dashboardAPI, IStudioMixPanelTrackingManager mixPanelTrackingManager) {
            this.dashboardAPI = dashboardAPI;
            this.mixPanelTrackingManager = mixPanelTrackingManager;
        }

        protected override void OnEntryToBeCreated(SceneSyncingSceneEntry entry) {
            base.OnEntryToBeCreated(entry);
            entry.SetSceneName(dashboardAPI.GetSceneNameFromId(entry.value.projectId,
                entry.value.sceneId));
            entry.onSyncFailed += Entry_onSyncFailed;
        }

        void Entry_onSyncFailed(object sender, SyncingSceneItem sceneItem) {
            // Reports the failing item's scene asset together with its error.
            mixPanelTrackingManager.TrackSyncErrorOccurred(sceneItem.RmpSceneAsset, sceneItem.Error);
        }

        void ShowOwnScenesOnly_onValueChanged(object sender, bool e) {
            // Re-applies the base class filter to the current data when the preference flips.
            FilterDataSource();
        }
    }
}
