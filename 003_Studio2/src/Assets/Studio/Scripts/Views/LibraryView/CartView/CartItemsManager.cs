/*
 * Shows the motion library cart as a list of entries backed by a linked event list. The list is
 * bound as the data source in Awake and linked to the manager's cart data by UpdateCartDatasource,
 * at most once. As each entry is created, the manager hooks its remove and view events, loads its
 * thumbnail and marks it purchased when the asset state is Downloaded; the hooks are released when
 * the entry is destroyed. Removal goes through the motion library manager, viewing is raised as a
 * static event, and GetCartTotalCost sums the prices of unpurchased items.
 */
using System;
using System.Collections.Generic;
using Assets.Studio2.Scripts.Managers;
using Assets.Studio2.Scripts.Views.LibraryView;
using Assets.Studio2.Scripts.Views.LibraryView.CartView;
using EntityTypes.MotionLibrary;
using JalvorixSession.Interfaces;
using JalvorixSession.models;
using Serilog;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Models;
using Studio2.Scripts.UI.MessageBox;
using Studio2.Scripts.Views.LibraryView;
using UnityEngine;
using ILogger = Serilog.ILogger;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Assets.Studio2.Scripts.Views.LibraryView.CartView
{
    public class CartItemsManager : EntryGenericInstancer<CartItemEntry>, ISerializedProperty
    {
        /// <summary>
        /// Bound as the instancer's data source, so entries follow its contents; after linking it
        /// mirrors the manager's cart data.
        /// </summary>
        private LinkedEventList<MotionLibraryAssetViewData> _cartItems = new LinkedEventList<MotionLibraryAssetViewData>();

        [StudioInject(StudioInjectionKey.IMotionLibraryManager)]
        private IMotionLibraryManager motionLibraryManager;

        /// <summary>
        /// Set after the first successful link and never reset, so later calls to
        /// UpdateCartDatasource return at once.
        /// </summary>
        private bool hasLinked;

        /// <summary>
        /// Static, so subscribers hear view requests from every cart manager instance without
        /// holding a reference to one.
        /// </summary>
        public static event EventHandler<MotionLibraryAssetViewData> onFullScreenViewRequested;
        public event EventHandler onValueChanged;

        public List<MotionLibraryAssetViewData> CartItems => _cartItems;
        
        private ILogger _logger;

        protected override void Awake()
        {
            base.Awake();

            SetDataSource(_cartItems);

            _logger = Logger.GetLogger<CartItemsManager>()
                .WithUnityContext(this);
        }

        protected override async void OnEntryToBeCreated(CartItemEntry cartEntry)
        {
            base.OnEntryToBeCreated(cartEntry);

            cartEntry.onEntryRequestRemove += Entry_onEntryRequestRemove;
            cartEntry.openAssetView += CartEntry_openAssetView;

            try
            {
                // A thumbnail failure that raises ArgumentException is only logged; the purchase
                // state below is still set.
                var texture = await MotionLibraryImageDownloadManager.GetLibraryThumbnailFromUrl(cartEntry.value, true);
                cartEntry.SetThumbnail(texture);
            } catch (ArgumentException e)
            {
                _logger.Error(e, "Failed to get thumbnail for {@MotionLibraryAsset}", cartEntry.value);
            }


            var assetState = motionLibraryManager.GetAssetState(cartEntry.value);
            cartEntry.SetIsAlreadyPurchased(assetState == AssetState.Downloaded);
        }

        protected override void OnEntryToBeDestroyed(CartItemEntry entry)
        {
            base.OnEntryToBeDestroyed(entry);

            entry.onEntryRequestRemove -= Entry_onEntryRequestRemove;
            entry.openAssetView -= CartEntry_openAssetView;
        }

        private async void Entry_onEntryRequestRemove(object sender, MotionLibraryAssetViewData assetToBeDeleted)
        {
            try
            {
                // The entry is not removed here; only the manager's cart is updated, and an
                // ArgumentException shows an error popup anchored to this transform.
                await motionLibraryManager.RemoveAssetFromCartAsync(assetToBeDeleted);
            }
            catch (ArgumentException e)
            {
                ErrorPopupPanel.ShowMessage(ErrorCode.MOTION_LIBRARY_UPDATE_CART_FAILED, e, transform);
            }
        }

        private void CartEntry_openAssetView(object sender, MotionLibraryAssetViewData assetToView)
        {
            onFullScreenViewRequested?.Invoke(this, assetToView);
        }

        /// <summary>
        ///     Updates the underlying datasource of the cart with the latest information from TeamSession. This can be required if
        ///     datasource have updated since the
        ///     last time the cart was populated
        /// </summary>
        public void UpdateCartDatasource()
        {
            if (hasLinked)
                return;

            var cartData = motionLibraryManager.GetCartData();
            // With no cart data yet, hasLinked stays false so a later call can retry the link.
            if (cartData == null)
                return;

            _cartItems.LinkTo(cartData);
            hasLinked = true;
        }

        /// <summary>
        /// Updates the status of the cart item entries by getting the latest information from TeamSession.
        /// </summary>
        public void UpdateCartItemsAssetStates()
        {
            // Refreshes only the purchased flags of existing entries; the list itself is not
            // changed.
            foreach (var entry in entries)
            {
                var assetState = motionLibraryManager.GetAssetState(entry.value);
                entry.SetIsAlreadyPurchased(assetState == AssetState.Downloaded);
            }
        }

        /// <summary>
        ///     Gets the total cost of all the cart items
        /// </summary>
        public int GetCartTotalCost()
        {
            var totalCost = 0;

            if (CartItems == null) return totalCost;

            // Each price is rounded up before summing, and items the manager reports as purchased
            // add nothing: prices 4.2 and 3.0 with the second purchased give 5.
            foreach (var cartItem in CartItems)
                if (!motionLibraryManager.IsAssetPurchased(cartItem))
                    totalCost += (int)Math.Ceiling(cartItem.molibAssetMetaData.price_usd);

            return totalCost;
        }

        public void RaiseOnValueChanged()
        {
            onValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
