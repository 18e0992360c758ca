/*
 * Boots the dashboard, builds the sync status popup with its three item lists and the online
 * status icon that opens it, then checks what the icon and popup report as connectivity and scene
 * uploads change. Connectivity is switched by reaching into the internet connectivity manager's
 * private configuration with reflection and swapping its probe address, so the short check
 * interval set in the constructor decides how fast the waits see each change. The steps depend on
 * one another and run in order: online and idle, offline with the popup opening by itself, online
 * again, then a closed scene uploading.
 */
using System.Reflection;
using System.Threading.Tasks;
using Jalvorix.Smartsuit.Studio;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio2.Scripts.FilteredEventLists;
using Studio2.Scripts.Views.HeaderView;
using Studio2.Scripts.Views.HeaderView.SyncingItemsInstancing;
using Xunit;

namespace Studio.Tests.Dashboard
{
    public class SyncStatusTests : DashboardTestBase
    {
        /// <summary>
        /// Shortens the connectivity check interval to a tenth of a second before Boot runs, so the
        /// Until waits below see the offline and online transitions quickly.
        /// </summary>
        public SyncStatusTests() => Jalvorix.Configuration.SettingsManager.AddJson("{\"InternetConnectivityManager\":{\"IntervalSeconds\":0.1}}");

        [Fact]
        public async Task Sync_icon_says_up_to_date_opens_its_popup_on_click_and_pops_it_up_by_itself_the_first_time_offline()
        {
            await Boot();
            // Local factory for an item list: each list filters by one rule type and instantiates
            // its rows from the given entry component's game object.
            T Items<T>(RuleType rule, UnityEngine.Component entry) where T : Studio2.Scripts.Models.ObjectGenericInstancer => View.Create<T>(m =>
            {
                m.filterRuleType = rule;
                Scene.Set(m, "prefabSource", entry.gameObject);
            });
            // The scene entry prefab carries its own item list, so remaining scene items are
            // listed under each scene row.
            var sceneEntry = View.Prefab<SceneSyncingSceneEntry>(e => Scene.Set(e, "sceneItemsManager",
                Items<SceneSyncingSceneItemsManager>(RuleType.SyncPanelRemainingSceneItems, View.Prefab<SceneSyncingSceneItemEntry>())));
            var popup = OnCanvas<SyncStatusPopUpPanel>(p =>
            {
                Scene.Set(p, "syncingScenesManager", Items<SceneSyncingScenesManager>(RuleType.SyncPanelSceneItems, sceneEntry));
                Scene.Set(p, "syncingDashboardItemsManager", Items<DashboardSyncingItemsManager>(RuleType.SyncPanelDashboardItems, View.Prefab<DashboardSyncingItemEntry>()));
            });
            // The icon's hook must carry the sync status panel's identity, or IconClicked would
            // not reach this popup.
            var icon = View.Create<OnlineStatusIconController>(c => Scene.Get<FloatingPanelHookOnRequest>(c, "syncStatusHook").identity = FloatingPanelIdentity.SYNC_STATUS_PANEL);
            Assert.Equal("Up to date", icon.TooltipText);
            icon.IconClicked();
            Assert.True(popup.IsVisible);
            Assert.Equal(("Up to date", false), (popup.SyncPanelTitle, popup.HasPendingSyncItems));
            popup.CloseFloatingPanel();

            // Reads the private configuration by name; if the field were renamed, GetField would
            // return null and this line would throw.
            var probe = StudioRuntimeUnity.internetConnectivityManager.GetType().GetField("_configuration", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(StudioRuntimeUnity.internetConnectivityManager);
            var url = probe.GetType().GetProperty("ProbeUrl");
            // The working probe address is kept so it can be put back once the offline state has
            // been checked.
            var online = url.GetValue(probe);
            url.SetValue(probe, "http://127.0.0.1:9/"); // the network goes away
            await Until(() => popup.IsVisible);
            Assert.StartsWith("No connection", icon.TooltipText);
            Assert.True(popup.FirstTimeOffline && popup.IsOffline);
            Assert.True(StudioRuntimeUnity.playerPrefs.hasOfflineInformationBeenShown);

            // Restoring the address lets the next checks succeed, and the tooltip goes back to up
            // to date.
            url.SetValue(probe, online);
            await Until(() => icon.TooltipText == "Up to date");

            var seen = new System.Collections.Generic.List<string>(); // a closed scene uploads: syncing, then up to date
            // Every tooltip change is recorded, because the brief syncing state may already be
            // over when Until polls.
            icon.onValueChanged += (_, _) => seen.Add(icon.TooltipText);
            var project = await Runtime.dashboardAPI.CreateProject(Runtime.teamAPI.selectedTeamId, "P");
            var scene = await Runtime.dashboardAPI.CreateScene(Runtime.teamAPI.selectedTeamId, project.project_id, "Walk");
            // Opening and then unloading the scene closes it, which is what starts its upload.
            await Runtime.OpenScene(scene.team_id, scene.project_id, scene.scene_id, null, false, true);
            Runtime.UnloadScene(scene.scene_id);
            await Until(() => seen.Contains("Syncing data") && icon.TooltipText == "Up to date");
        }
    }
}
