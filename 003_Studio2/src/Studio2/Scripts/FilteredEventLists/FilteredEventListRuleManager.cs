/*
 * Holds one shared rule instance per RuleType and passes session context into the rules that need
 * it. Each key maps to a single instance, so a user or API set through UpdateUser or
 * SetDashboardAPI is seen by every list that uses that rule. These setters should run before those
 * lists filter or sort.
 */
using System.Collections.Generic;
using Entities.Abstractions.Generics;
using JalvorixSession.models;
using StudioRuntimes.FileAPI.Dashboard;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.FilteredEventLists.Rules;
using Studio2.Scripts.Views.SceneView;
using UnityEngine;

namespace Studio2.Scripts.FilteredEventLists
{
    public static class FilteredEventListRuleManager
    {
        /// <summary>
        /// Built once by the static initializer, so every rule is constructed eagerly when the
        /// class is first used. Indexing with a RuleType missing from this table throws
        /// KeyNotFoundException.
        /// </summary>
        public static Dictionary<RuleType, FilteredEventListRuleObject> filterRules =
            new Dictionary<RuleType, FilteredEventListRuleObject>()
            {
                {RuleType.DashboardTeamCollaborators, new DashboardTeamCollaboratorsRule()},
                {RuleType.DashboardTeamProjects, new DashboardTeamProjectsRule()},
                {RuleType.DashboardTeamProjectScenes, new DashboardTeamProjectScenesRule()},
                {RuleType.RecentEditedScenes, new DashboardRecentEditedScenesRule()},
                {RuleType.SampleScenes, new DashboardSampleScenesRule()},
                {RuleType.PresetsList, new PresetsListRule()},
                {RuleType.SceneHistoryListRule, new SceneHistoryListRule()},
                {RuleType.SyncPanelDashboardItems, new SyncPanelDashboardItemsRule()},
                {RuleType.SyncPanelSceneItems, new SyncPanelSceneItemsRule()},
                {RuleType.SyncPanelRemainingSceneItems, new SyncPanelRemainingSceneItemsRule()},
                {RuleType.LimitInstancedLibraryAssetElements, new LimitInstancedLibraryAssetElementsRule()},
                {RuleType.MaxInstancedLibraryPublisherElements, new MaxInstancedLibraryPublisherElementsRule()},
                {RuleType.MaxInstancedLibrarySearchParameterElements, new MaxInstancedLibrarySearchParameterElements()},
                {RuleType.MaxInstancedStringElements, new MaxInstancedStringElements()},
                {RuleType.MotionLibraryFilterOptionsList, new MotionLibraryFilterOptionsRule()},
                {RuleType.MotionLibraryFacets, new MotionLibraryFacetsRule()},
                {RuleType.HideSelectedTeam, new HideSelectedTeamRule()},
                {RuleType.SelectedTeam, new SelectedTeamRule()},
                {RuleType.WhatsNewEntriesRule, new WhatsNewEntriesRule()},
                {RuleType.NotificationsList, new NotificationsListRule()},
            };

        /// <summary>
        /// Only rules implementing INeedStudioUserRule receive the user, and the rest are skipped.
        /// Nothing here rebuilds lists that were already filtered, so they keep their old order
        /// until they next rebuild.
        /// </summary>
        public static void UpdateUser(StudioUser user)
        {
            foreach (var rule in filterRules.Values)
            {
                if(rule is INeedStudioUserRule needingUserRule)
                    needingUserRule.UpdateUser(user);
            }
        }
        
        /// <summary>
        /// Same pattern as UpdateUser, for rules implementing INeedDashboardAPIRule. As there, no
        /// list is rebuilt by this call.
        /// </summary>
        public static void SetDashboardAPI(IDashboardAPI dashboardAPI)
        {
            foreach (var rule in filterRules.Values)
            {
                if(rule is INeedDashboardAPIRule needingUserRule)
                    needingUserRule.SetDashboardAPI(dashboardAPI);
            }
        }
    }
}
