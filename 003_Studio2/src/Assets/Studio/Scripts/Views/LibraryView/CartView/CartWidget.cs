/*
 * Backs the cart button on the dashboard: its properties report whether the cart is shown, how
 * many items it holds and whether the current user may pay from the team balance. Awake subscribes
 * to cart updates, team library data updates, team changes and the selected dashboard panel. Each
 * handler ends by raising the value-changed notification so these properties are evaluated again,
 * and OnDestroy removes the same four handlers. Cart additions and removals are also sent to the
 * tracking manager, and OpenCartPanel passes the user's role data to the cart floating panel
 * before opening it.
 */
using Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard.MotionLibrary;
using JalvorixSession;
using JalvorixSession.Interfaces;
using JalvorixSession.models;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Login;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.LibraryView.CartView
{
    public class CartWidget : SerializedPropertyBase
    {
        [SerializeField] private FloatingPanelHookOnRequest cartFloatingPanelHook;

        [StudioInject(StudioInjectionKey.ILoginAPI)]
        protected ILoginAPI loginAPI;

        [StudioInject(StudioInjectionKey.TeamAPI)]
        protected ITeamAPI teamAPI;

        [StudioInject(StudioInjectionKey.IMotionLibraryManager)]
        protected IMotionLibraryManager motionLibraryManager;

        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        protected IStudioMixPanelTrackingManager mixPanelTrackingManager;

        private StudioUser currentUser => loginAPI.user;

        protected override void Awake()
        {
            base.Awake();

            motionLibraryManager.onCartUpdated += MotionLibraryManager_onCartUpdated;
            motionLibraryManager.onTeamLibraryDataUpdated += MotionLibraryManager_onTeamLibraryDataUpdated;
            teamAPI.onTeamChanged += TeamAPI_onTeamChanged;
            StudioUIManager.uiContextManager.selectedDashboardPanelView.onValueChanged += SelectedDashboardPanelView_onValueChanged;
        }

        /// <summary>
        /// Must mirror the subscriptions made in Awake, one removal per handler.
        /// </summary>
        private void OnDestroy()
        {
            motionLibraryManager.onCartUpdated -= MotionLibraryManager_onCartUpdated;
            motionLibraryManager.onTeamLibraryDataUpdated -= MotionLibraryManager_onTeamLibraryDataUpdated;
            teamAPI.onTeamChanged -= TeamAPI_onTeamChanged;
            StudioUIManager.uiContextManager.selectedDashboardPanelView.onValueChanged -= SelectedDashboardPanelView_onValueChanged;
        }

        private void MotionLibraryManager_onCartUpdated(object sender, CartUpdatedEventArgs args)
        {
            // Only Add and Remove are tracked; any other event type still raises the change
            // notification.
            switch (args.cartEventType)
            {
                case CartEventType.Add:
                    mixPanelTrackingManager.TrackCartItemAdded(args.asset.molibAssetMetaData);
                    break;
                case CartEventType.Remove:
                    mixPanelTrackingManager.TrackCartItemRemoved(args.asset.molibAssetMetaData);
                    break;
            }
            RaiseOnValueChanged();
        }

        private void MotionLibraryManager_onTeamLibraryDataUpdated(object sender, System.EventArgs args)
        {
            RaiseOnValueChanged();
        }

        private void SelectedDashboardPanelView_onValueChanged(object sender, DashboardPanelsEnum panel)
        {
            RaiseOnValueChanged();
        }

        private void TeamAPI_onTeamChanged(object sender, TeamChangedEventArgs args)
        {
            RaiseOnValueChanged();
        }

        public bool ShowCartWidget
        {
            get
            {
                // Visible only while the Motion Library dashboard panel is selected.
                if (StudioUIManager.uiContextManager.selectedDashboardPanelView.Value != DashboardPanelsEnum.MotionLibrary)
                    return false;
                return true;
            }
        }

        public bool IsCartEmpty
        {
            get { return CartItemsNumber == 0; }
        }

        public bool CanUseTeamBalance
        {
            // False when there is no current user, because the null user falls back to false.
            get{ return currentUser?.canUseTeamBalance ?? false;}
        }
        
        public int CartItemsNumber
        {
            // Read from the manager on each access rather than cached, so it stays current between
            // notifications.
            get { return motionLibraryManager.GetCartItemsCount(); }
        }

        public string CartItemsNumberString
        {
            get { return CartItemsNumber.ToString(); }
        }

        public string UseTeamBalanceTooltipText
        {
            get
            {
                // Returns null when purchasing is allowed; otherwise the message names the user's
                // role, and the role is left blank if there is no user.
                if (!CanUseTeamBalance)
                {
                    return $"Your team role '<b>{currentUser?.role}</b>' is not allowed to purchase";
                }

                return null;
            }
        }

        public void OpenCartPanel()
        {
            CartViewFloatingPanel cartFloatingPanel =
                (CartViewFloatingPanel)cartFloatingPanelHook.GetFloatingPanel();
            // Role data is set before GrabControl opens the panel, so it is in place when the
            // panel shows; a current user must be present here.
            cartFloatingPanel.SetUserRoleData(userRole: currentUser.role.ToString(), canAddToTeamBalance: currentUser.canAddToTeamBalance, canUseTeamBalance: currentUser.canUseTeamBalance);
            cartFloatingPanelHook.GrabControl(); //Open Panel
        }
    }
}
