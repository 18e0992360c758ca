/*
 * Provides the shared base for dashboard panels that list entries through one of several
 * instancers, one per view layout. Awake wires every instancer to the same filter rule and data
 * source and restores the saved sort option for the panel type. It then picks the instancer and
 * scroll rect for the saved layout and filters. Later changes to sorting, layout or the selected
 * dashboard panel end in FilterDataAndRaise, which refilters the active instancer and raises a
 * value change for UI bindings. Keyboard shortcuts are subscribed when this panel becomes the
 * selected one.
 */
using System;
using System.Collections.Generic;
using JalvorixSession.models;
using Jalvorix.Smartsuit.Studio;
using Serilog;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.FilteredEventLists;
using Studio2.Scripts.FilteredEventLists.Rules;
using Studio2.Scripts.Managers.ShortcutsManager.DataStructures;
using Studio2.Scripts.Models;
using Studio2.Scripts.Utilities;
using Studio2.Scripts.Views.ContextMenuView;
using Studio2.Scripts.Views.DashboardView.UI;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Login;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Managers;

namespace Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard.Panels
{
    public abstract class DashboardBasePanel<I, R> : SerializedPropertyBase where I : IEntryGenericInstancer
        where R : IFilteredEventListRule, new()
    {
        /// <summary>
        /// Maps each layout to its instancer; UpdateLayoutType indexes it with the saved layout, so
        /// every layout that can be saved needs an entry here, and the same holds for ScrollRects.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("_instancers")]
        protected SerializedDictionary<ViewLayoutType, I> Instancers;

        [SerializeField]
        [FormerlySerializedAs("_sortingController")]
        protected SortingController SortingController;

        /// <summary>
        /// One rule instance shared by all instancers, so changing its sort or user affects every
        /// layout at once.
        /// </summary>
        protected R InstancerRule { get; } = new R();

        [SerializeField]
        private RightClickContextMenu _titleContextMenu;

        [SerializeField]
        protected SerializedDictionary<ViewLayoutType, ScrollRect> ScrollRects;

        protected I ActiveInstancer { get; private set; }
        protected ScrollRect ActiveScrollRect { get; private set; }

        protected Serilog.ILogger Logger;

        [StudioInject(StudioInjectionKey.ILoginAPI)]
        protected readonly ILoginAPI LoginAPI;

        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        protected readonly IStudioMixPanelTrackingManager MixPanelTrackingManager;

        protected abstract DashboardPanelsEnum PanelType { get; }
        protected abstract List<SortingTypes> SortingOptions { get; }
        protected abstract ILinkedEventList DataSource { get; }
        protected abstract void InitializeRightClickContextMenu(RightClickContextMenu menu);
        public abstract void NavigateBack();
        public abstract string EmptyStateText { get; }
        public abstract string TitleText { get; }
        /// <summary>
        /// Tokens for the shortcuts subscribed when this panel becomes selected, kept so they can
        /// be unsubscribed together when another panel is selected.
        /// </summary>
        private readonly List<ShortcutSubscriptionToken> _shortcutsSubscriptionTokens = new List<ShortcutSubscriptionToken>();

        /// <summary>
        /// Zero while no instancer is active.
        /// </summary>
        protected int EntriesCount => ActiveInstancer?.GetEntriesCount() ?? 0;

        protected override void Awake()
        {
            base.Awake();
            
            Logger = Entities.Abstractions.Helper.Logger.GetLogger<DashboardBasePanel<I, R>>().WithUnityContext(this);

            LoginAPI.onUserLoginSuccess += LoginAPI_onUserLoginSuccess;
            StudioUIManager.uiContextManager.selectedDashboardPanelView.onValueChanged += SelectedDashboardPanelView_onValueChanged;

            if (_titleContextMenu != null)
                _titleContextMenu.onContextMenuOpen += TitleContextMenu_onContextMenuOpen;

            if (SortingController != null)
            {
                // A sorting controller requires a rule that supports sorting; a rule without
                // IHasSorting fails here with an exception instead of leaving the controller
                // unwired.
                if (!(InstancerRule is IHasSorting hasSortingRule))
                    throw new InvalidCastException($"{InstancerRule} is not of type {nameof(IHasSorting)}");

                // The saved option for this panel type is applied to the rule first, so the
                // controller starts out showing the rule's current sorting.
                hasSortingRule.SetSortingOption(StudioRuntimeUnity.playerPrefs.dashboardSortingOptions.GetSortingOption(PanelType));
                SortingController.Initialize(hasSortingRule.Sorting, SortingOptions);
                SortingController.onSortingOptionChanged += SortingController_onSortingOptionChanged;
            }

            // Every instancer gets the rule and data source before UpdateLayoutType filters, so
            // switching layouts later needs no rewiring.
            foreach (var instancer in Instancers.Values)
            {
                instancer.SetFilterRule(InstancerRule);
                instancer.SetDataSource(DataSource);
            }

            // Must come last: it sets ActiveInstancer, which FilterDataAndRaise dereferences.
            UpdateLayoutType();
        }

        protected virtual void OnDestroy()
        {
            LoginAPI.onUserLoginSuccess -= LoginAPI_onUserLoginSuccess;
            StudioUIManager.uiContextManager.selectedDashboardPanelView.onValueChanged -= SelectedDashboardPanelView_onValueChanged;

            if (_titleContextMenu != null)
                _titleContextMenu.onContextMenuOpen -= TitleContextMenu_onContextMenuOpen;

            if (SortingController != null)
                SortingController.onSortingOptionChanged -= SortingController_onSortingOptionChanged;
        }

        /// <summary>
        /// Only rules that depend on the current user receive the newly logged-in user; other rules
        /// ignore logins.
        /// </summary>
        private void LoginAPI_onUserLoginSuccess(object sender, StudioUser e)
        {
            if (InstancerRule is INeedStudioUserRule needStudioUserRule)
                needStudioUserRule.UpdateUser(e);
        }

        private void TitleContextMenu_onContextMenuOpen(object sender, EventArgs e)
        {
            InitializeRightClickContextMenu(_titleContextMenu);
        }
        
        private void SortingController_onSortingOptionChanged(object sender, SortingOption sortingOption)
        {
            // Persisted per panel type before applying, so the choice is read back by Awake next
            // time.
            StudioRuntimeUnity.playerPrefs.dashboardSortingOptions.SaveSortingOption(PanelType, sortingOption);
            
            if (!(InstancerRule is IHasSorting hasSortingRule))
                throw new InvalidCastException($"{InstancerRule} is not of type {nameof(IHasSorting)}");

            hasSortingRule.SetSortingOption(sortingOption);
            FilterDataAndRaise();
            
            MixPanelTrackingManager.TrackDashboardSortingChanged(PanelType, sortingOption);
        }

        private void SelectedDashboardPanelView_onValueChanged(object sender, DashboardPanelsEnum selectedPanel)
        {
            // Shortcuts are subscribed and the data refiltered when this panel becomes the
            // selected one; selecting any other panel unsubscribes all held tokens and empties the
            // list.
            if (selectedPanel == PanelType)
            {
                _shortcutsSubscriptionTokens.Add(StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("go-back-backspace", NavigateBack));
                _shortcutsSubscriptionTokens.Add(StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("go-back-mouse", NavigateBack));
                _shortcutsSubscriptionTokens.Add(StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("select-all", SelectAll));
                _shortcutsSubscriptionTokens.Add(StudioRuntimeUnity.shortcutsManager.SubscribeToKeyboardShortcut("deselect-all", DeselectAll));

                FilterDataAndRaise();
            }
            else
            {
                StudioRuntimeUnity.shortcutsManager.UnsubscribeFrom(_shortcutsSubscriptionTokens);
                _shortcutsSubscriptionTokens.Clear();
            }
        }

        /// <summary>
        /// Read from player prefs on each call rather than cached, so the binding properties below
        /// follow the saved value.
        /// </summary>
        protected ViewLayoutType GetViewLayoutType() => StudioRuntimeUnity.playerPrefs.DashboardLayoutOptions.GetLayout(PanelType);

        /// <summary>
        /// Refilters only the active instancer; an inactive layout is refiltered when
        /// UpdateLayoutType makes it active.
        /// </summary>
        protected void FilterDataAndRaise()
        {
            ActiveInstancer.FilterDataSource();
            RaiseOnValueChanged();
        }

        private void SelectAll()
        {
            Logger.Debug("Select all invoked");
        }

        private void DeselectAll()
        {
            Logger.Debug("Deselect all invoked");
        }

        #region View layout change

        /// <summary>
        /// Switches instancer and scroll rect together and refilters, so the newly shown layout
        /// reflects the current rule and data.
        /// </summary>
        private void UpdateLayoutType()
        {
            var type = GetViewLayoutType();
            ActiveInstancer = Instancers[type];
            ActiveScrollRect = ScrollRects[type];
            FilterDataAndRaise();
        }

        /// <summary>
        /// Saves first, because UpdateLayoutType reads the layout back from player prefs rather
        /// than taking the argument.
        /// </summary>
        private void SetViewLayout(ViewLayoutType type)
        {
            StudioRuntimeUnity.playerPrefs.DashboardLayoutOptions.SetLayout(PanelType, type);
            MixPanelTrackingManager.TrackDashboardViewLayoutChanged(PanelType, type);
            UpdateLayoutType();
        }

        #endregion


        #region UI bindings

        /// <summary>
        /// False until the active instancer reports at least one entry; for example, a filter that
        /// leaves 0 entries yields false.
        /// </summary>
        public bool HasEntries => EntriesCount > 0;

        public bool IsLayoutGridView => GetViewLayoutType() == ViewLayoutType.Grid;
        public bool IsLayoutListView => GetViewLayoutType() == ViewLayoutType.List;
        /// <summary>
        /// The layout as its enum's integer value, for bindings that select by number.
        /// </summary>
        public int ViewLayoutTypeInt => (int)GetViewLayoutType();

        public void SetGridLayoutView() => SetViewLayout(ViewLayoutType.Grid);
        public void SetListViewLayout() => SetViewLayout(ViewLayoutType.List);


        #endregion
    }
}
