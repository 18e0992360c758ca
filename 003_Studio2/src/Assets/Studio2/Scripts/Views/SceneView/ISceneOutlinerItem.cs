using System;
using System.Collections.Generic;
using Studio2.Scripts.Models.Sources.ContextMenu;
using StudioRuntimes.Utilities;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public interface ISceneOutlinerItem
    {
        public event EventHandler onValueUpdated;

        public event EventHandler onContextMenuUpdated;

        public event EventHandler onStartRenameRequested;

        public string Name { get; }

        public Guid Guid { get; }

        public SceneElementType ItemType { get; }

        public Sprite Icon { get; }

        /// <summary>
        /// Should the managers send the context Menu for the item
        /// in this SceneOutlinerItem. If it has no context menu,
        /// returning an empty list or null is appropriate.
        /// The null value and the empty list are treated the same way by the managers
        /// </summary>
        public List<IContextMenuItem> ContextMenuItems { get; }

        /// <summary>
        /// Are the scene outliner items, or their handlers, allowed to receive interaction
        /// from the user. This value should be used by the handlers to allow or block interactions
        /// until this "Existing" status is transitional
        /// </summary>
        public bool IsInteractable { get; }

        public void RaiseOnStartRenameRequested();

        public void RaiseOnContextMenuUpdated();

        /// <summary>
        /// This is purely for visual representation of the options when the OnCotextMenuIsInvoked()
        /// is called. This is outside of the general pipeline that managers follow
        /// </summary>
        public void SetContextMenuItems(List<IContextMenuItem> items);

        /// <summary>
        /// Kept apart from RequestRename, which goes through onRenameRequested on renameable items.
        /// </summary>
        public void SetName(string name);

        public string GetRenameInitialValue();

        /// <summary>
        /// So that functionality from the item itself can be used by the UI
        /// </summary>
        public string GetInfoText();

        /// <summary>
        /// If this item *in particular* has any secondary selection behaviours, return them in this HashSet,
        /// otherwise return null.
        /// It is up to the SceneOutlinerManager to transmit all this through the outliner explorer
        /// and store this information to keep track of 
        /// and control the selection state of items
        /// </summary>
        public HashSet<ISceneOutlinerItem> GetSecondarySelections();

        /// <summary>
        /// Events are not raised on their own; a caller that changes the item calls the matching
        /// Raise method.
        /// </summary>
        public void RaiseOnValueUpdated();

        public void SetIsInteractable(bool isInteractable);

        /// <summary>
        /// Declared here rather than inherited from IDisposable, so a using statement cannot
        /// dispose an item through this interface.
        /// </summary>
        public void Dispose();
    }
}
