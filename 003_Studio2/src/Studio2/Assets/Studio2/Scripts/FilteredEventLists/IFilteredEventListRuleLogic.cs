/*
 * Rule type identifiers for filtered lists, plus small optional interfaces a rule can implement to
 * receive settings. The settings are a sorting option, a user-modifiable-only flag, a maximum
 * element count with an on/off switch, the current StudioUser and a dashboard API. Each interface
 * holds only setters or read-back properties, so code holding a rule can check which interfaces it
 * implements and pass in the matching values.
 */
using System;
using JalvorixSession.models;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Views.DashboardView.UI;
using StudioRuntimes.FileAPI.Dashboard;

namespace Studio2.Scripts.FilteredEventLists
{
    /// <summary>
    /// Every member has an explicit number, and the values 5 to 7, 11, 12, 24 and 28 to 9999 are
    /// unused. A member's value does not depend on its place in the list.
    /// </summary>
    [Serializable]
    public enum RuleType
    {
        None = 0,
        DashboardTeamCollaborators = 1,
        DashboardTeamProjects = 2,
        DashboardTeamProjectScenes = 3,
        SelectedTeam = 4,
        HideSelectedTeam = 8,
        RecentEditedScenes = 9,
        MotionLibraryFacets = 10,
        LimitInstancedLibraryAssetElements = 13,
        MaxInstancedLibraryPublisherElements = 14,
        MaxInstancedStringElements = 15,
        PresetsList = 16,
        MotionLibraryFilterOptionsList = 17,
        MaxInstancedLibrarySearchParameterElements = 18,
        SyncPanelDashboardItems = 19,
        /// <summary>
        /// This member is declared before SyncPanelRemainingSceneItems but numbered after it, so
        /// Enum.GetValues returns 20 before 21.
        /// </summary>
        SyncPanelSceneItems = 21,
        SyncPanelRemainingSceneItems = 20,
        SampleScenes = 22,
        ManuallySetFilterRule = 23,
        WhatsNewEntriesRule = 25,
        SceneHistoryListRule = 26,
        NotificationsList = 27,
        FilteredListUnitTestsRule = 10000
    }

    public interface IHasSorting
    {
        SortingOption Sorting { get; }
        void SetSortingOption(SortingOption sortingOption);
    }

    public interface IUserModifiableContentRule
    {
        void SetOnlyUserModifiable(bool onlyUserModifiable);
    }

    /// <summary>
    /// Pairs a cap value with a separate switch that says whether the cap applies. The two setters
    /// change them independently.
    /// </summary>
    public interface IMaxInstancedElementsRule
    {
        bool ApplyMaxRange { get; }
        int MaxRangeValue { get; }
        void UpdateMaxRangeValue(int maxRange);
        void SetApplyMaxRange(bool apply);
    }

    public interface INeedStudioUserRule
    {
        void UpdateUser(StudioUser user);
    }

    public interface INeedDashboardAPIRule
    {
        void SetDashboardAPI(IDashboardAPI dashboardAPI);
    }
}
