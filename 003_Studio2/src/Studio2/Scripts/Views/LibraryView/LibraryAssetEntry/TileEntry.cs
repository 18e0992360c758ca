/*
 * Represents one asset tile in the library view and turns input from its preview, double-click and
 * context menu components into events that carry the tile itself. OnEntryStart subscribes to those
 * components and OnEntryDestroyed removes the same handlers. Display properties are derived from
 * the bound value, the asset state and the logged-in user. Every state change ends in
 * RaiseOnValueChanged so the bound view refreshes. UpdateTileData fills in asset state, publisher
 * name and the static thumbnail, which is downloaded asynchronously.
 */
using System;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.Managers;
using EntityTypes.MotionLibrary;
using JalvorixSession.Interfaces;
using JalvorixSession.models;
using Serilog;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Models.Sources.ContextMenu;
using Studio2.Scripts.UI.MouseBehaviours;
using Studio2.Scripts.Views.ContextMenuView;
using Studio2.Scripts.Views.LibraryView.AssetVisualisation;
using UnityEngine;
using UnityEngine.EventSystems;
using Entities.Abstractions.Helper.IO;
using Entities.Abstractions.Helper;
using Studio2.Scripts.Views.LibraryView.TileManagement;

namespace Studio2.Scripts.Views.LibraryView.LibraryAssetEntry
{
    /// <summary>
    /// An item which covers all attributes for an asset tile in the library view.
    /// </summary>
    [RequireComponent(typeof(LibraryTilePreviewView))]
    [RequireComponent(typeof(DoubleClickUIBehaviour))]
    public class LibraryTileEntry : DataViewEntryWithProperty<MotionLibraryAssetViewData>, IPointerClickHandler
    {
        /// <summary>
        /// These events pass the tile as their argument so one listener can serve many tiles.
        /// </summary>
        public event EventHandler<LibraryTileEntry> onOpenAssetView;
        public event EventHandler<LibraryTileEntry> onAssetEntryStartHovering;
        public event EventHandler<LibraryTileEntry> onAssetEntryStopHovering;
        public event EventHandler<LibraryTileEntry> onTileDragStarted;
        public event EventHandler<LibraryTileEntry> onTileDragEnded;

        protected RightClickContextMenu rightClickContextMenu;

        public event EventHandler<Vector2> onMovePreviewCamera;

        // this is a tile component
        private LibraryTilePreviewView hoverPreviewView;
        private DoubleClickUIBehaviour doubleClickUIBehaviour;
        public event EventHandler<MotionLibraryAssetViewData> onItemDownloadRequest;
        public event EventHandler<MotionLibraryAssetViewData> onToggleAddAssetToCart;

        private AssetState assetState;
        public bool IsHovering { get; private set; }
        public bool IsSelected { get; private set; }
        /// <summary>
        /// Cart and purchase flags come from assetState, which is changed only through
        /// UpdateTileState.
        /// </summary>
        public bool IsAssetInCart => assetState == AssetState.AddedToCart;
        public bool IsAssetPurchased => assetState == AssetState.Purchased;
        /// <summary>
        /// False when no user is logged in.
        /// </summary>
        public bool CanUseTeamBalance => user != null && user.canUseTeamBalance;
        public bool IsMotionLibraryEntry => value.molibAssetMetaData.asset_id != null;
        public bool IsFreeAsset => value.molibAssetMetaData.price_tier == MotionLibraryAssetViewData.MoLibAssetPriceCategories.Free;
        public bool IsThumbnailSet => hoverPreviewView?.IsThumbnailSet() ?? false;
        /// <summary>
        /// The action button shows only for users who can use team balance on assets they have not
        /// bought. It is interactable unless the asset is already in the cart or an action is
        /// running; for example, an asset in the cart shows a disabled button.
        /// </summary>
        public bool ShowActionButton => CanUseTeamBalance && !IsAssetPurchased;
        public bool IsActionButtonInteractable => !IsAssetInCart && !IsActionInProgress;
        public bool IsActionInProgress { get; private set; }
        public bool PreviewDownloadFailed { get; private set; }

        public string Title => value.name;
        public string CreatorName => value.CreatorName;
        /// <summary>
        /// A free asset shows "Free"; otherwise the text is "$" followed by GetPriceString().
        /// </summary>
        public string MotionLibraryAssetPrice => !IsFreeAsset ? "$" + value.GetPriceString() : "Free";
        public string CartActionText => IsAssetInCart ? "In cart" : "Add to cart";

        protected override string ViewName => value.Name;
        private StudioUser user => (StudioUser)StudioUIManager.config.loggedInUser;

        public LibraryTilePreviewView previewComponent => hoverPreviewView;
        private bool isDragging;

        private Serilog.ILogger _logger;

        public void Awake()
        {
            // The logger is bound to this component's Unity context so log entries point back to
            // the tile.
            _logger = Entities.Abstractions.Helper.Logger.GetLogger<LibraryTileEntry>().WithUnityContext(this);
        }

        /// <summary>
        /// RequireComponent guarantees the preview and double-click components. The final
        /// RaiseOnValueChanged pushes the initial state to the view once the handlers are attached.
        /// </summary>
        protected override void OnEntryStart()
        {
            hoverPreviewView = GetComponent<LibraryTilePreviewView>();
            doubleClickUIBehaviour = GetComponent<DoubleClickUIBehaviour>();
            rightClickContextMenu = GetComponent<RightClickContextMenu>();
            
            hoverPreviewView.onHoverStarted += HoverPreviewView_OnHoverStarted;
            hoverPreviewView.onHoverStopped += HoverPreviewView_OnHoverStopped;
            hoverPreviewView.onMovePreviewCamera += HoverPreviewView_OnMovePreviewCamera;
            hoverPreviewView.onTileDragStarted += HoverPreviewView_OnTileDragStarted;
            hoverPreviewView.onTileDragEnded += HoverPreviewView_OnTileDragEnded;

            doubleClickUIBehaviour.onDoubleClick += DoubleClickUIBehaviour_onDoubleClick;

            rightClickContextMenu.onContextMenuOpen += RightClickContextMenu_onContextMenuOpen;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Removes exactly the handlers added in OnEntryStart so the components stop calling back
        /// into a destroyed entry.
        /// </summary>
        public override void OnEntryDestroyed()
        {
            base.OnEntryDestroyed();
            hoverPreviewView.onHoverStarted -= HoverPreviewView_OnHoverStarted;
            hoverPreviewView.onHoverStopped -= HoverPreviewView_OnHoverStopped;
            hoverPreviewView.onMovePreviewCamera -= HoverPreviewView_OnMovePreviewCamera;
            hoverPreviewView.onTileDragStarted -= HoverPreviewView_OnTileDragStarted;
            hoverPreviewView.onTileDragEnded -= HoverPreviewView_OnTileDragEnded;

            doubleClickUIBehaviour.onDoubleClick -= DoubleClickUIBehaviour_onDoubleClick;

            rightClickContextMenu.onContextMenuOpen -= RightClickContextMenu_onContextMenuOpen;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // A click that ends a drag does not open the asset, and right clicks are left to the
            // context menu.
            if (isDragging || eventData.button == PointerEventData.InputButton.Right) return;

            OpenAssetView();
        }

        /// <summary>
        /// The flag is set before raising so the view and listeners both see the new hover state.
        /// </summary>
        private void HoverPreviewView_OnHoverStarted(object sender, EventArgs e)
        {
            IsHovering = true;
            RaiseOnValueChanged();
            onAssetEntryStartHovering?.Invoke(this, this);
        }

        private void HoverPreviewView_OnHoverStopped(object sender, EventArgs e)
        {
            IsHovering = false;
            RaiseOnValueChanged();
            onAssetEntryStopHovering?.Invoke(this, this);
        }

        private void HoverPreviewView_OnMovePreviewCamera(object sender, Vector2 e)
        {
            onMovePreviewCamera?.Invoke(this, e);
        }

        /// <summary>
        /// Unlike the hover events, drag events pass the preview view as sender; isDragging
        /// suppresses the click that ends the drag.
        /// </summary>
        private void HoverPreviewView_OnTileDragStarted(object sender, EventArgs e)
        {
            isDragging = true;
            onTileDragStarted?.Invoke(sender, this);
        }

        private void HoverPreviewView_OnTileDragEnded(object sender, EventArgs e)
        {
            isDragging = false;
            onTileDragEnded?.Invoke(sender, this);
        }

        private void DoubleClickUIBehaviour_onDoubleClick(object sender, PointerEventData eventData)
        {
        }

        /// <summary>
        /// The menu items are added each time the menu opens, so they reflect the current state.
        /// Purchased assets return early and are never offered the cart item. The asset file on
        /// disk decides between opening the download folder and offering a download. For
        /// unpurchased assets the cart item is disabled while an action is in progress.
        /// </summary>
        private void RightClickContextMenu_onContextMenuOpen(object sender, EventArgs e)
        {
            rightClickContextMenu.AddMenuItem(new ContextMenuItem("View asset", OpenAssetView));
            
            if (IsAssetPurchased)
            {
                if(IOHelper.FileExists(LibraryUiManager.GetAssetPath(value)))
                {
                    rightClickContextMenu.AddMenuItem(new ContextMenuItem("Open download folder", LibraryUiManager.OpenDownloadFolderPath));
                }
                else
                {
                    rightClickContextMenu.AddMenuItem(new ContextMenuItem("Download .fbx file", DownloadTeamAsset));
                }

                return;
            }

            var cartText = IsAssetInCart ? "Remove from cart" : "Add to cart";
            rightClickContextMenu.AddMenuItem(new ContextMenuItem(cartText, ToggleAddAssetToCart, isEnabled: !IsActionInProgress));
        }

        /// <summary>
        /// Raising here refreshes IsActionButtonInteractable and the enabled state of the cart menu
        /// item.
        /// </summary>
        public void SetIsActionInProgress(bool isInProgress)
        {
            IsActionInProgress = isInProgress;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// State and publisher are applied with raise false. The raise after the await runs once
        /// the thumbnail step finishes, including when it logged an ArgumentException. Being async
        /// void, the method returns to the caller before the thumbnail arrives.
        /// </summary>
        public async void UpdateTileData(IMotionLibraryManager motionLibraryManager, TilePreviewAttributes entryTilePreviewAttributes)
        {
            UpdateTileState(motionLibraryManager.GetAssetState(value), false);
            SetPublisherName(motionLibraryManager.GetOrganizationName(value.molibAssetMetaData.publisher), false);

            await SetStaticThumbnail(entryTilePreviewAttributes);

            RaiseOnValueChanged();
        }

        /// <summary>
        /// Inverts the flag, so a loaded preview clears PreviewDownloadFailed.
        /// </summary>
        public void UpdateTilePreviewError(bool isPreviewLoaded)
        {
            PreviewDownloadFailed = !isPreviewLoaded;
            RaiseOnValueChanged();
        }

        public void SetSelectedState(bool isSelected)
        {
            IsSelected = isSelected;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Callers that batch several updates pass false and raise once at the end.
        /// </summary>
        public void UpdateTileState(AssetState newAssetState, bool raise = true)
        {
            assetState = newAssetState;
            if (raise) RaiseOnValueChanged();
        }

        /// <summary>
        /// The name is written to both the view data and its metadata so either source shows the
        /// same publisher.
        /// </summary>
        private void SetPublisherName(string name, bool raise = true)
        {
            value.creator_name = name;
            value.molibAssetMetaData.SetPublisherName(name);
            if (raise) RaiseOnValueChanged();
        }

        public void OpenAssetView()
        {
            onOpenAssetView?.Invoke(this, this);
        }

        /// <summary>
        /// Whether the asset is added or removed is left to the listener; this only rejects
        /// purchased assets with a warning.
        /// </summary>
        public void ToggleAddAssetToCart()
        {
            if (IsAssetPurchased)
            {
                _logger.Warning("Tried to add asset {@Asset} to cart that was already purchased", value);
                return;
            }

            onToggleAddAssetToCart?.Invoke(this, value);
        }

        /// <summary>
        /// Only purchased assets may be downloaded; other requests are logged and dropped.
        /// </summary>
        public void DownloadTeamAsset()
        {
            if (!IsAssetPurchased)
            {
                _logger.Warning("Tried to download asset {@Asset} to is not purchased/owned", value);
                return;
            }
            
            onItemDownloadRequest?.Invoke(this, value);
        }

        /// <summary>
        /// A null texture marks the preview as failed. The thumbnail is applied only when the tile
        /// is not hovered and its camera has not moved, so it never replaces an interactive
        /// preview; a skipped thumbnail is not applied later here. Only ArgumentException is
        /// caught, so other exceptions pass up to the caller.
        /// </summary>
        private async Task SetStaticThumbnail(TilePreviewAttributes entryTilePreviewAttributes)
        {
            try
            {
                var texture = await MotionLibraryImageDownloadManager.GetLibraryThumbnailFromUrl(value, true);
                PreviewDownloadFailed = texture == null;

                if (!IsHovering && !entryTilePreviewAttributes.hasCameraMoved)
                {
                    hoverPreviewView.SetTextureToThumbnail(texture);
                }

                RaiseOnValueChanged();
            }
            catch (ArgumentException e)
            {
                _logger.Error(e, "Failed to download thumbnail for {@MotionLibraryAssetViewData}", value);
            }
        }
    }
}
