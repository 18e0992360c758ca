/*
 * Drives the motion library cart popup, exposing computed state such as balance, total, button
 * text, tooltips and colours that the bound view reads after each RaiseOnValueChanged. It
 * subscribes to the motion library manager's cart, team data, purchase and top-up events in Awake
 * and removes them in OnDestroy. The team balance is fetched asynchronously and cached, and the
 * cart total is read live from the cart items manager. Purchasing takes two clicks: the first only
 * switches the button to a confirmation label, and the second runs the checkout.
 */
using System;
using System.Collections.Generic;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Views.LibraryView.CartView;
using Entities.Abstractions.Helper;
using Jalvorix.Smartsuit.Studio;
using JalvorixSession;
using JalvorixSession.Interfaces;
using JalvorixSession.models;
using Serilog;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Utilities;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard.MotionLibrary
{
    public class CartViewFloatingPanel : PopupFloatingPanelSerializedProperty
    {
        [StudioInject(StudioInjectionKey.IMotionLibraryManager)]
        private IMotionLibraryManager motionLibraryManager;
        [StudioInject(StudioInjectionKey.IMixPanelTrackingManager)]
        private IStudioMixPanelTrackingManager mixPanelTrackingManager;

        [SerializeField]
        private CartItemsManager cartItemsManager;
        /// <summary>
        /// Cached result of the last successful balance fetch; it stays 0 until UpdateBalance
        /// completes at least once.
        /// </summary>
        private float teamBalance;
        private Serilog.ILogger _logger;
        /// <summary>
        /// Arms the two-step purchase. It is cleared only when the panel opens, so after a
        /// completed or failed checkout it stays set and further clicks purchase at once.
        /// </summary>
        private bool purchasedClickedOnce;
        /// <summary>
        /// Used only inside the permission tooltip texts.
        /// </summary>
        private string userRole;
        public override FloatingPanelIdentity Identity => FloatingPanelIdentity.LIBRARIES_MOTION_LIBRARY_CART_PANEL;
        public bool CanAddToTeamBalance { get; private set; }
        public bool CanUseTeamBalance { get; private set; }
        public bool IsPurchaseInProgress { get; private set; }
        public bool PurchaseCompleted { get; private set; }
        /// <summary>
        /// Compares the exact float balance with the integer total, so a balance of 49.6 against a
        /// total of 50 is insufficient even though TeamBalanceString shows "$50".
        /// </summary>
        public bool HasSufficientBalance => teamBalance >= totalPrice;
        public bool IsPurchaseButtonEnabled => HasSufficientBalance && !IsCartEmpty;
        /// <summary>
        /// Goes beyond IsPurchaseButtonEnabled by also requiring the role to allow spending and at
        /// least one cart item not yet owned.
        /// </summary>
        public bool IsPurchaseButtonInteractable => !IsCartEmpty && HasSufficientBalance && CanUseTeamBalance && !motionLibraryManager.AreAllCartItemsPurchased();
        public bool IsCartEmpty => motionLibraryManager.IsCartEmpty();
        public int ItemsPurchasedCount { get; private set; }
        private int totalPrice => cartItemsManager.GetCartTotalCost();

        public string CartButtonText => purchasedClickedOnce ? "Confirm purchase" : "Purchase";
        public string TeamBalanceString => $"${teamBalance:F0}";
        public string TotalPriceString => $"${totalPrice:F0}";
        public string ItemsPurchasedText => UiUtilities.SingularPluralCountText(ItemsPurchasedCount, "asset") + " successfully purchased";
        /// <summary>
        /// Null when the role may top up, so no tooltip is shown in that case; the same pattern
        /// applies to the purchase tooltip below.
        /// </summary>
        public string AddToTeamBalanceTooltipText => CanAddToTeamBalance ? null : $"Your team role '<b>{userRole}</b>' is not allowed to top-up your team balance";
        public string UseTeamBalanceTooltipText => CanUseTeamBalance ? null : $"Your team role '<b>{userRole}</b>' is not allowed to purchase";
        public Color TeamBalanceColor => HasSufficientBalance ? StudioColorManager.GetColor(global::Studio2.Scripts.UI.ColorManagement.UIColorTags.SignalSuccessPrimary) : StudioColorManager.GetColor(global::Studio2.Scripts.UI.ColorManagement.UIColorTags.SignalErrorPrimary);

        protected override void Awake()
        {
            base.Awake();

            _logger = Entities.Abstractions.Helper.Logger.GetLogger<CartViewFloatingPanel>().WithUnityContext(this);
            // Subscriptions happen after base.Awake; each one is matched by an unsubscribe in
            // OnDestroy so a destroyed panel is not called back.
            motionLibraryManager.onCartUpdated += MotionLibraryManager_onCartUpdated;
            motionLibraryManager.onTeamLibraryDataUpdated += MotionLibraryManager_onTeamLibraryDataUpdated;
            motionLibraryManager.onTeamPurchaseCompleted += MotionLibraryManager_onTeamPurchaseCompleted;
            motionLibraryManager.onTeamBalanceTopUp += MotionLibraryManager_onTeamBalanceTopUp;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            motionLibraryManager.onCartUpdated -= MotionLibraryManager_onCartUpdated;
            motionLibraryManager.onTeamLibraryDataUpdated -= MotionLibraryManager_onTeamLibraryDataUpdated;
            motionLibraryManager.onTeamPurchaseCompleted -= MotionLibraryManager_onTeamPurchaseCompleted;
            motionLibraryManager.onTeamBalanceTopUp -= MotionLibraryManager_onTeamBalanceTopUp;
        }

        private void MotionLibraryManager_onTeamLibraryDataUpdated(object sender, EventArgs e)
        {
            UpdateCartData();
        }

        private void MotionLibraryManager_onCartUpdated(object sender, EventArgs e)
        {
            // A cart change only re-raises bindings, because the total and the empty state are
            // computed on read.
            this.RaiseOnValueChanged();
        }

        private void MotionLibraryManager_onTeamPurchaseCompleted(object sender, List<MotionLibraryAssetViewData> e)
        {
            UpdateCartData();
            // After checkout, the cart source and balance are reloaded before the per-item asset
            // states are refreshed.
            cartItemsManager.UpdateCartItemsAssetStates();
        }

        private void MotionLibraryManager_onTeamBalanceTopUp(object sender, EventArgs e)
        {
            UpdateBalance();
        }

        protected override void OnPanelOpen()
        {
            base.OnPanelOpen();
            // Each opening restarts the two-step flow and hides any earlier success state.
            purchasedClickedOnce = false;
            PurchaseCompleted = false;
            mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.CART_OPENED);
            this.RaiseOnValueChanged();
        }

        public void SetUserRoleData(string userRole, bool canAddToTeamBalance, bool canUseTeamBalance)
        {
            this.userRole = userRole;
            CanAddToTeamBalance = canAddToTeamBalance;
            CanUseTeamBalance = canUseTeamBalance;
            this.RaiseOnValueChanged();
        }

        /// <summary>
        /// The method is async void, so callers cannot await it. Only ArgumentException is caught
        /// and logged; on that failure teamBalance keeps its previous value.
        /// </summary>
        private async void UpdateBalance()
        {
            try
            {
                teamBalance = await motionLibraryManager.GetCurrentFundsInAccountAsync();
                this.RaiseOnValueChanged();
            }
            catch (ArgumentException e)
            {
                _logger.Error(e, "Could not read team balance");
            }
        }

        private void UpdateCartData()
        {
            // The cart source is refreshed synchronously, while the balance arrives later through
            // its own RaiseOnValueChanged.
            cartItemsManager.UpdateCartDatasource();
            UpdateBalance();
        }

        private void SetPurchaseClickedOnce()
        {
            purchasedClickedOnce = true;
            this.RaiseOnValueChanged();
        }

        private void SetPurchaseInProgress(bool purchaseInProgress)
        {
            IsPurchaseInProgress = purchaseInProgress;
            this.RaiseOnValueChanged();
        }

        public void TopUpBalance()
        {
            Application.OpenURL(StudioRuntimeUnity.GetCurrentTeamSettingsUrl());
            mixPanelTrackingManager.TrackGenericEvent(GenericMixpanelEvents.TOP_UP_BALANCE_CLICKED);
        }

        public async void PurchaseItems()
        {
            // First call: only arm the confirmation so the button reads "Confirm purchase";
            // nothing is bought.
            if (!purchasedClickedOnce)
            {
                SetPurchaseClickedOnce();
                return;
            }

            try
            {
                SetPurchaseInProgress(true);

                // The total and a copy of the items are captured before the await so tracking
                // reports the cart as it was when checkout began.
                var totalCost = totalPrice;
                var cartItems = new List<MotionLibraryAssetViewData>(cartItemsManager.CartItems);

                var purchase = await motionLibraryManager.PurchaseAssetsInCartAsync();
                // The count comes from the returned purchase lines, not from the cart size, and
                // feeds ItemsPurchasedText.
                ItemsPurchasedCount = purchase.item_lines.Count;

                mixPanelTrackingManager.TrackCartItemsPurchased(cartItems, totalCost);
                PurchaseCompleted = true;
            }
            catch (Exception e)
            {
                // Any failure is shown to the user as a checkout error popup and logged;
                // PurchaseCompleted stays false.
                ErrorPopupPanel.ShowMessage(
                    ErrorCode.MOTION_LIBRARY_CHECKOUT_CART_FAILED,
                    e,
                    transform
                );
                _logger.Error(e, "Motion Library checkout failed");
            }
            finally
            {
                // Runs on success and failure alike, so the in-progress state never stays stuck
                // on.
                SetPurchaseInProgress(false);
            }
        }

        public void ViewTeamLibrary()
        {
            // Switches the dashboard to the team library before closing this popup.
            StudioUIManager.uiContextManager.SetDashboardPanel(DashboardPanelsEnum.TeamLibrary);
            CloseFloatingPanel();
        }
    }
}
