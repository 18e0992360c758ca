using System;
using JalvorixSession.models;

namespace JalvorixSession
{
    public class CartUpdatedEventArgs : EventArgs
    {
        public CartEventType cartEventType { get; }
        /// <summary>The motion added or removed; null when the cart was cleared.</summary>
        public MotionLibraryAssetViewData asset { get; }

        public CartUpdatedEventArgs(CartEventType cartEventType, MotionLibraryAssetViewData asset)
        {
            this.cartEventType = cartEventType;
            this.asset = asset;
        }
    }
}
