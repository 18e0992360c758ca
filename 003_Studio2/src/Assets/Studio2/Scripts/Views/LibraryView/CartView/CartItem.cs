using System;
using EntityTypes.MotionLibrary;
using JalvorixSession.models;
using Studio2.Scripts.Managers;
using UnityEngine;
using UnityEngine.UI;
using Logger = Entities.Abstractions.Helper.Logger;

namespace Assets.Studio2.Scripts.Views.LibraryView.CartView
{
    /// <summary>
    /// View of one cart asset. Remove and view requests are only raised as events, and
    /// CartItemsManager handles them.
    /// </summary>
    public class CartItemEntry : DataViewEntryWithProperty<MotionLibraryAssetViewData>
    {
        public event EventHandler<MotionLibraryAssetViewData> onEntryRequestRemove;
        public event EventHandler<MotionLibraryAssetViewData> openAssetView;

        private Texture2D thumbnail;

        protected override string ViewName => value.name;

        /// <summary>
        /// Sets the thumbnail
        /// </summary>
        /// <param name="thumbnail">Asset Preview thumbnail</param>
        public void SetThumbnail(Texture2D thumbnail)
        {
            // No change notification is raised here, unlike SetIsAlreadyPurchased.
            this.thumbnail = thumbnail;
        }

        /// <summary>
        /// Sets whether the asset is already purchased
        /// </summary>
        /// <param name="isPurchased">Is the asset already purchased</param>
        public void SetIsAlreadyPurchased(bool isPurchased)
        {
            // Raising onValueChanged makes bound UI refresh the purchased state.
            IsAlreadyPurchased = isPurchased;
            
            RaiseOnValueChanged();
        }

        /// <summary>
        ///     Is the asset already bought and downloaded
        /// </summary>
        public bool IsAlreadyPurchased { get; private set; }

        /// <summary>
        ///     Title of the item
        /// </summary>
        public string Title => value.name;

        /// <summary>
        ///     Price of the item
        /// </summary>
        public string Price => value.molibAssetMetaData.price_tier != MotionLibraryAssetViewData.MoLibAssetPriceCategories.Free ? "$" + value.GetPriceString() : "Free";

        public Texture2D AssetThumbnail => thumbnail;

        /// <summary>
        /// Request removal of the asset from the cart
        /// </summary>
        public void RemoveItemFromCart()
        {
            // Only raises the event. The cart itself is changed by whoever handles it.
            onEntryRequestRemove?.Invoke(this, value);
        }

        /// <summary>
        /// Request viewing full information about the motion library asset
        /// </summary>
        public void ViewAsset()
        {
            // Only raises the event. The full view is opened by whoever handles it.
            openAssetView?.Invoke(this, value);
        }
    }
}
