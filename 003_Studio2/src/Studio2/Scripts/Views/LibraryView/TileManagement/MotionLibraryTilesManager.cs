/*
 * Instantiates library tile entries and manages the state around them: per-tile preview attributes
 * and thumbnail slots, hover and drag tracking, a selection set, and busy and ownership state
 * refreshed from the motion library manager. Entry events are subscribed when an entry is created
 * and removed when it is destroyed, and most are re-raised on this manager's own events so views
 * can listen in one place. Purchases, cart changes and team data updates each re-query asset state
 * from the manager and push it into matching tiles, which also clears their in-progress flag. When
 * the filter rule caps instanced elements, a viewport limiter re-filters the data source whenever
 * its visible count changes.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using EntityTypes;
using JalvorixSession;
using JalvorixSession.Interfaces;
using JalvorixSession.models;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.FilteredEventLists;
using Studio2.Scripts.Models;
using Studio2.Scripts.Views.LibraryView.LibraryAssetEntry;
using Studio2.Scripts.UI;
using UnityEngine;

namespace Studio2.Scripts.Views.LibraryView.TileManagement
{
    public class MotionLibraryTilesManager : EntryGenericInstancer<LibraryTileEntry>
    {
        public event EventHandler<int>? onSelectionChange;
        public event EventHandler<LibraryTileEntry>? onEntryOpenAssetView;
        public event EventHandler<LibraryTileEntry>? onEntryCreated;
        public event EventHandler<MotionLibraryAssetViewData>? onToggleAddAssetToCart;
        public event EventHandler<TilePreviewArgs>? onAssetEntryStartHovering;
        public event EventHandler<TilePreviewArgs>? onAssetEntryStopHovering;
        public event EventHandler<Vector2>? onMovePreviewCamera;
        public event EventHandler<MotionLibraryAssetViewData>? onItemDownloadRequest;

        // IMPORTANT!!! When adding/replacing mocap tiles, use asset_id for making the comparison, since after updating the tile after a purchase, the mocap type is null
        private readonly Dictionary<MotionLibraryAssetViewData, LibraryTileEntry> currentlySelectedTiles = new();
        [SerializeField, Header("Settings")] private bool isSelectionEnabled;
        /// <summary>
        /// Public so that other code can fill it. Each entry gets a null slot on creation, and
        /// whatever texture sits there is destroyed along with the entry.
        /// </summary>
        public readonly Dictionary<LibraryTileEntry, Texture2D> generatedStaticThumbnails = new();
        /// <summary>
        /// One record per entry, created once and passed both to the tile and to every hover event.
        /// Camera and playback state set during one preview is therefore still there on the next.
        /// </summary>
        public readonly Dictionary<LibraryTileEntry, TilePreviewAttributes> tilePreviewAttributes = new();
        /// <summary>
        /// Set to the hovered tile when a drag starts and cleared when it ends. While it is set,
        /// hover events are held back.
        /// </summary>
        private LibraryTileEntry? currentlyDraggingTile;
        /// <summary>
        /// Holds at most one tile, because starting a hover on another tile first ends the previous
        /// hover.
        /// </summary>
        private LibraryTileEntry? currentlyHoveringTile;
        private LimitActiveChildrenInViewport? limitActiveChildren;

        [StudioInject(StudioInjectionKey.IMotionLibraryManager)]
        private IMotionLibraryManager motionLibraryManager = null!;

        /// <summary>
        /// Read at the moment of a click, and either Shift key counts.
        /// </summary>
        private bool isMultiSelecting => Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

        protected override void Awake()
        {
            base.Awake();

            // We need the cast, for when we change FilterRules.
            if (FilterRule is IMaxInstancedElementsRule maxInstancedElementsRule)
            {
                // Created only when the filter rule caps instanced elements. Otherwise
                // limitActiveChildren stays null and OnDestroy skips it.
                limitActiveChildren = new LimitActiveChildrenInViewport(gameObject, prefabSource, container, maxInstancedElementsRule);
                limitActiveChildren.onMaxVisibleChildrenChanged += LimitActiveChildren_onMaxVisibleChildrenChanged;
            }

            // The injected manager must already be set when Awake runs, because its events are
            // subscribed here.
            motionLibraryManager.onTeamPurchaseCompleted += MotionLibraryManager_onTeamPurchaseCompleted;
            motionLibraryManager.onCartUpdated += MotionLibraryManager_onCartUpdated;
            motionLibraryManager.onTeamLibraryDataUpdated += MotionLibraryManager_onTeamLibraryDataUpdated;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (limitActiveChildren != null)
            {
                limitActiveChildren.onMaxVisibleChildrenChanged -= LimitActiveChildren_onMaxVisibleChildrenChanged;
                // The handler is removed before disposal so that no change notification reaches
                // this destroyed manager.
                limitActiveChildren.Dispose();
            }

            motionLibraryManager.onTeamPurchaseCompleted -= MotionLibraryManager_onTeamPurchaseCompleted;
            motionLibraryManager.onCartUpdated -= MotionLibraryManager_onCartUpdated;
            motionLibraryManager.onTeamLibraryDataUpdated -= MotionLibraryManager_onTeamLibraryDataUpdated;
        }

        protected override void OnEntryToBeCreated(LibraryTileEntry entry)
        {
            base.OnEntryToBeCreated(entry);

            entry.onAssetEntryStartHovering += Entry_onAssetEntryStartHovering;
            entry.onAssetEntryStopHovering += Entry_onAssetEntryStopHovering;
            entry.onMovePreviewCamera += EntryView_onMovePreviewCamera;

            entry.onTileDragStarted += EntryView_onTileDragStarted!;
            entry.onTileDragEnded += EntryView_onTileDragEnded!;
            entry.onOpenAssetView += Entry_onOpenAssetView!;
            entry.onToggleAddAssetToCart += Entry_onToggleAddAssetToCart;
            entry.onItemDownloadRequest += TeamAssetEntry_onItemDownloadRequest;

            // Guarded with ContainsKey so that an entry which already has records keeps them,
            // instead of Add throwing on a duplicate key.
            if (!generatedStaticThumbnails.ContainsKey(entry))
            {
                generatedStaticThumbnails.Add(entry, null);
            }

            if (!tilePreviewAttributes.ContainsKey(entry))
            {
                tilePreviewAttributes.Add(entry, new TilePreviewAttributes());
            }

            // Must come after the attributes record exists, because that record is looked up by
            // index here.
            entry.UpdateTileData(motionLibraryManager, tilePreviewAttributes[entry]);

            // Raised last, so listeners receive a fully wired entry.
            onEntryCreated?.Invoke(this, entry);
        }

        protected override void OnEntryToBeDestroyed(LibraryTileEntry entry)
        {
            base.OnEntryToBeDestroyed(entry);

            entry.onAssetEntryStartHovering -= Entry_onAssetEntryStartHovering;
            entry.onAssetEntryStopHovering -= Entry_onAssetEntryStopHovering;
            entry.onMovePreviewCamera -= EntryView_onMovePreviewCamera;

            entry.onTileDragStarted -= EntryView_onTileDragStarted!;
            entry.onTileDragEnded -= EntryView_onTileDragEnded!;
            entry.onOpenAssetView -= Entry_onOpenAssetView!;
            entry.onToggleAddAssetToCart -= Entry_onToggleAddAssetToCart;
            entry.onItemDownloadRequest -= TeamAssetEntry_onItemDownloadRequest;

            // A destroyed tile that is still hovered first gets a stop-hover, so listeners can end
            // its preview. This has to happen before its attributes are removed, because the stop
            // handler reads them.
            if (currentlyHoveringTile == entry)
            {
                Entry_onAssetEntryStopHovering(this, entry);
            }

            if (generatedStaticThumbnails.ContainsKey(entry))
            {
                // The stored texture is a Unity object, so it is destroyed before its slot is
                // removed.
                Destroy(generatedStaticThumbnails[entry]);
                generatedStaticThumbnails.Remove(entry);
            }

            if (tilePreviewAttributes.ContainsKey(entry))
            {
                tilePreviewAttributes.Remove(entry);
            }
        }

        private void LimitActiveChildren_onMaxVisibleChildrenChanged(object? sender, int e)
        {
            // A new visible-child cap changes how many entries the rule lets through, so the data
            // source is filtered again.
            FilterDataSource();
        }

        private void MotionLibraryManager_onTeamPurchaseCompleted(object? sender,
                                                                  List<MotionLibraryAssetViewData> purchasedAssets)
        {
            foreach (var purchasedAsset in purchasedAssets)
            {
                UpdateTileState(purchasedAsset);
            }
        }

        private void MotionLibraryManager_onCartUpdated(object? sender, CartUpdatedEventArgs args)
        {
            var cartEventType = args.cartEventType;
            // Adding or removing an item affects one asset, so only that asset's tile is
            // refreshed. A cleared cart can affect any tile. Other event types are ignored.
            switch (cartEventType)
            {
                case CartEventType.ItemAdded:
                case CartEventType.ItemRemoved:
                    UpdateTileState(args.asset);
                    return;
                case CartEventType.CartCleared:
                    // Called if the user cleared the cart, in this case just update all the tiles, which are assured to be in this manager universe.
                    UpdateAllTilesState();
                    return;
            }
        }

        private void MotionLibraryManager_onTeamLibraryDataUpdated(object? sender, EventArgs e)
        {
            UpdateAllTilesState();
        }

        private void TeamAssetEntry_onItemDownloadRequest(object? sender, MotionLibraryAssetViewData assetToDownload)
        {
            onItemDownloadRequest?.Invoke(this, assetToDownload);
        }

        public List<MotionLibraryAssetViewData> GetCurrentlySelectedAssets()
        {
            return currentlySelectedTiles.Keys.ToList();
        }

        private void UpdateAssetState(LibraryTileEntry tileEntry)
        {
            // Asks the manager for the asset's current state and gives it to the tile. It then
            // clears the busy flag that Entry_onToggleAddAssetToCart set, which is how a cart
            // toggle's busy state ends once the cart update arrives.
            var currentState = motionLibraryManager.GetAssetState(tileEntry.value);
            tileEntry.UpdateTileState(currentState, true);

            SetIsActionInProgress(tileEntry.value, false);
        }

        public void UpdateAllTilesState()
        {
            foreach (var tileEntry in entries)
            {
                UpdateAssetState(tileEntry);
            }
        }

        /// <summary>
        /// Matches with Equals and stops at the first hit, so if the same asset appears in two
        /// tiles, only the first one is refreshed.
        /// </summary>
        public void UpdateTileState(MotionLibraryAssetViewData asset)
        {
            foreach (var tileEntry in entries)
            {
                if (asset.Equals(tileEntry.value))
                {
                    UpdateAssetState(tileEntry);
                    break;
                }
            }
        }

        /// <summary>
        /// Uses the same first-match lookup as UpdateTileState.
        /// </summary>
        public void SetIsActionInProgress(MotionLibraryAssetViewData asset, bool isInProgress)
        {
            foreach (var tileEntry in entries)
            {
                if (asset.Equals(tileEntry.value))
                {
                    tileEntry?.SetIsActionInProgress(isInProgress);
                    break;
                }
            }
        }

        public void DeselectAllEntries()
        {
            // Clearing before the refresh makes every tile show as unselected and raises
            // onSelectionChange with 0.
            currentlySelectedTiles.Clear();
            RefreshEntriesUiSelectionState();
        }

        private void RefreshEntriesUiSelectionState()
        {
            foreach (var entry in entries)
            {
                // Selection is keyed by asset, so a tile shows as selected whenever its value
                // equals a selected asset.
                if (currentlySelectedTiles.TryGetValue(entry.value, out var _))
                {
                    entry.SetSelectedState(true);
                }
                else
                {
                    entry.SetSelectedState(false);
                }
            }

            // Emit a count not an id, we can later then use this method implementing a IEnumerable<MotionLibraryAssetViewData>
            // instead.
            onSelectionChange?.Invoke(this, currentlySelectedTiles.Count);
        }

        private void Entry_onEntryClicked(object sender, MotionLibraryAssetViewData clickedEntry)
        {
            // Don't let the user select the tile
            if (!isSelectionEnabled)
            {
                return;
            }

            if (!isMultiSelecting)
            {
                currentlySelectedTiles.Clear();
            }

            if (!currentlySelectedTiles.ContainsKey(clickedEntry))
            {
                currentlySelectedTiles.Add(clickedEntry, (LibraryTileEntry)sender);
            }
            else
            {
                currentlySelectedTiles.Remove(clickedEntry);
            }

            RefreshEntriesUiSelectionState();
        }

        private void Entry_onOpenAssetView(object sender, LibraryTileEntry libraryTileEntry)
        {
            onEntryOpenAssetView?.Invoke(this, libraryTileEntry);
        }

        private void Entry_onAssetEntryStartHovering(object sender, LibraryTileEntry libraryTileEntry)
        {
            //If we are hovering over an object and another object has not officially erased the reference, then erase
            if (currentlyHoveringTile != null)
            {
                // Ends the previous hover, with a null sender, before taking the new one, so stop
                // and start events pair up.
                Entry_onAssetEntryStopHovering(null!, currentlyHoveringTile);
            }

            // Recorded even during a drag, so that drag end can tell which tile the pointer
            // finished over.
            currentlyHoveringTile = libraryTileEntry;

            //If dragging do not call the hover even.
            if (currentlyDraggingTile != null)
            {
                return;
            }

            onAssetEntryStartHovering?.Invoke(this, new TilePreviewArgs(libraryTileEntry, tilePreviewAttributes[libraryTileEntry]));
        }

        private void Entry_onAssetEntryStopHovering(object? sender, LibraryTileEntry libraryTileEntry)
        {
            // Cleared whether or not a drag is running, so the hover reference keeps following the
            // pointer.
            currentlyHoveringTile = null;

            //If dragging do not call the hover even.
            if (currentlyDraggingTile != null)
            {
                return;
            }

            onAssetEntryStopHovering?.Invoke(this, new TilePreviewArgs(libraryTileEntry, tilePreviewAttributes[libraryTileEntry]));
        }

        private void EntryView_onTileDragStarted(object sender, LibraryTileEntry e)
        {
            // Stores the hovered tile rather than the event's tile, which ties the drag to the
            // preview that was already showing.
            currentlyDraggingTile = currentlyHoveringTile;
        }

        private void EntryView_onMovePreviewCamera(object? sender, Vector2 e)
        {
            onMovePreviewCamera?.Invoke(sender, e);
        }

        private void EntryView_onTileDragEnded(object sender, LibraryTileEntry e)
        {
            // Example: a drag starts on tile A and ends over tile B. Hover events were suppressed
            // throughout, so A's preview is stopped here and B's is started. Ending over no tile
            // stops only A's preview. Ending over A sends nothing, because A's preview is still
            // current.
            if (currentlyHoveringTile != currentlyDraggingTile)
            {
                onAssetEntryStopHovering?.Invoke(sender, new TilePreviewArgs(currentlyDraggingTile, tilePreviewAttributes[currentlyDraggingTile]));

                if (currentlyHoveringTile != null)
                {
                    onAssetEntryStartHovering?.Invoke(this, new TilePreviewArgs(currentlyHoveringTile, tilePreviewAttributes[currentlyHoveringTile]));
                }
            }

            currentlyDraggingTile = null;
        }

        private void Entry_onToggleAddAssetToCart(object? sender, MotionLibraryAssetViewData asset)
        {
            // The tile is marked busy before the request is raised. It stays busy until a cart
            // update or a purchase refreshes its state through UpdateAssetState.
            SetIsActionInProgress(asset, true);
            onToggleAddAssetToCart?.Invoke(sender, asset);
        }
    }
}
