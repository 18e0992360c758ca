/*
 * Serves as the base for a scene outliner row that mirrors an ISceneOutlinerItem. It turns pointer
 * input into selection, inline rename, double-click and context menu requests, and raises these as
 * events for its owner. OnEntryStart calls SetEntryParameters before reading the capability flags
 * that decide which handlers to attach, and OnEntryDestroyed reads the same flags to detach them.
 * Colours and the background tag are recomputed on each read from the primary and secondary
 * selection state and the item's interactivity. Each state change ends with RaiseOnValueChanged.
 */
using System;
using System.Collections;
using Studio2.Scripts.Models;
using Studio2.Scripts.UI;
using Studio2.Scripts.UI.ColorManagement;
using Assets.Studio2.Scripts.UI.DragAndDrop;
using Studio2.Scripts.UI.MouseBehaviours;
using Studio2.Scripts.Utilities;
using Studio2.Scripts.Views.ContextMenuView;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView
{
    public abstract class SceneOutlinerEntry : SelectedListDataViewEntryWithProperty<ISceneOutlinerItem>, IOutlinerRenameable, IOutlinerDragAndDroppable, IOutlinerHasContextMenu, ICanHaveChildren, ISecondarySelectable
    {
        /// <summary>
        /// doubleClickUIBehaviour is subscribed in every entry's start and destroy, so it must be
        /// assigned on each prefab.
        /// </summary>
        [SerializeField] protected DoubleClickUIBehaviour doubleClickUIBehaviour;
        [SerializeField] protected DragAndDropSender dragAndDropSender;
        [SerializeField] protected DragAndDropReceiverUI dragAndDropReceiver;
        [SerializeField] protected RightClickContextMenu contextMenu;
        [SerializeField] protected TMPro.TMP_InputField renameInputField;

        public abstract void SetEntryParameters();

        protected override string ViewName => value.Name;

        public event EventHandler<RenameEntryArgs> onRenameRequested;
        public event EventHandler<int> onChildCountChanged;
        public event EventHandler<ISceneOutlinerItem> onRequestContextMenuItems;
        public event EventHandler<ISceneOutlinerItem> onDoubleClick;

        public bool IsSecondarySelected { get; private set; }
        /// <summary>
        /// True for either kind of selection. It decides the label and icon colour branches.
        /// </summary>
        private bool _hasAnySelectedState => isSelected || IsSecondarySelected;
        public Relationship SelectionRelationship { get; private set; }

        public bool entryCanBeDoubleClicked { get; protected set; }

        protected override void OnEntryStart()
        {
            base.OnEntryStart();

            // Called before the flag checks below, so any flags a subclass sets in it decide which
            // events get subscribed.
            SetEntryParameters();

            value.onValueUpdated += Value_OnValueUpdated;
            value.onContextMenuUpdated += Value_OnContextMenuUpdated;

            if (HasContextMenu)
            {
                contextMenu.onContextMenuOpen += ContextMenu_onContextMenuOpen;
            }

            if (canBeRenamed)
            {
                value.onStartRenameRequested += Value_onStartRenameRequested;
            }


            doubleClickUIBehaviour.onSingleClick += DoubleClickUIBehaviour_onSingleClick;

            if (entryCanBeDoubleClicked)
            {
                doubleClickUIBehaviour.onDoubleClick += DoubleClickUIBehaviour_onDoubleClick;
            }
        }

        /// <summary>
        /// Mirrors OnEntryStart using the same flags, so the flags need to keep the values they had
        /// at start for each handler to be detached.
        /// </summary>
        public override void OnEntryDestroyed()
        {
            base.OnEntryDestroyed();

            value.onValueUpdated -= Value_OnValueUpdated;
            value.onContextMenuUpdated -= Value_OnContextMenuUpdated;

            if (HasContextMenu)
            {
                contextMenu.onContextMenuOpen -= ContextMenu_onContextMenuOpen;
            }

            if (canBeRenamed)
            {
                value.onStartRenameRequested -= Value_onStartRenameRequested;
            }
            

            doubleClickUIBehaviour.onSingleClick -= DoubleClickUIBehaviour_onSingleClick;

            if (entryCanBeDoubleClicked)
            {
                doubleClickUIBehaviour.onDoubleClick -= DoubleClickUIBehaviour_onDoubleClick;
            }
        }

        private void Value_OnValueUpdated(object sender, EventArgs e)
        {
            RaiseOnValueChanged();
        }

        private void Value_OnContextMenuUpdated(object sender, EventArgs e)
        {
            // Hands the item's current menu items to the context menu each time the item reports a
            // menu change.
            contextMenu.AddMenuItems(value.ContextMenuItems);
        }

        private void ContextMenu_onContextMenuOpen(object sender, EventArgs e)
        {
            RequestContextMenu();
        }

        /// <summary>
        /// A click on an already selected row schedules a rename after the double-click window. A
        /// click on an unselected row selects it, but only if selection is allowed.
        /// </summary>
        private void DoubleClickUIBehaviour_onSingleClick(object sender, UnityEngine.EventSystems.PointerEventData e)
        {
            if (isSelected)
            {
                StartCoroutine(StartRenameCoroutine());
            }
            else
            {
                if (canBeSelected)
                {
                    RequestSelect();

                    RaiseOnValueChanged();
                }
            }
        }

        protected virtual void DoubleClickUIBehaviour_onDoubleClick(object sender, UnityEngine.EventSystems.PointerEventData e)
        {
            if (entryCanBeDoubleClicked)
            {
                onDoubleClick?.Invoke(this, value);
            }
        }


        public bool canBeRenamed
        {
            get;
            protected set;
        }

        private void Value_onStartRenameRequested(object sender, EventArgs e)
        {
            StartRename();
        }

        /// <summary>
        /// Does nothing when renaming is disabled, already in progress, or the row is inactive in
        /// the hierarchy. Otherwise it selects the row, fills the input field with the item's
        /// initial rename value and marks the row as renaming.
        /// </summary>
        public void StartRename()
        {
            if (!canBeRenamed || IsBeingRenamed || !gameObject.activeInHierarchy)
            {
                return;
            }

            RequestSelect();

            IsBeingRenamed = true;
            renameInputField.text = value.GetRenameInitialValue();
            SetSelected(true);

            RaiseOnValueChanged();
        }

        public void StopRename()
        {
            IsBeingRenamed = false;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Always ends renaming first. It raises onRenameRequested only when renaming is allowed
        /// and the name is non-blank and differs from the initial value; for example, submitting an
        /// unchanged "Actor 1" just closes the field.
        /// </summary>
        public void RequestRename(string name)
        {
            StopRename();

            if (!canBeRenamed)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(name))
            {
                return;
            }

            if (name == value.GetRenameInitialValue())
            {
                return;
            }

            RaiseOnRenameRequested(this, new RenameEntryArgs(value, name));
        }

        /// <summary>
        /// Waits out the double-click window. If a double click happened, or the row lost selection
        /// meanwhile, no rename starts, so a double click does not also open the rename field.
        /// </summary>
        private IEnumerator StartRenameCoroutine()
        {
            yield return new WaitForSeconds(doubleClickUIBehaviour.waitForDoubleClickCheck);

            if (!doubleClickUIBehaviour.wasDoubleClicked && isSelected)
            {
                StartRename();
            }
        }

        protected void RaiseOnRenameRequested(object sender, RenameEntryArgs renameEntryArgs)
        {
            onRenameRequested?.Invoke(sender, renameEntryArgs);
            RaiseOnValueChanged();
        }


        protected bool canBeSelected { get; set; }

        /// <summary>
        /// Deselecting a row that is being renamed ends the rename.
        /// </summary>
        public override void SetSelected(bool select)
        {
            base.SetSelected(select);

            if (!select && IsBeingRenamed)
            {
                StopRename();
            }
        }

        /// <summary>
        /// The relationship is stored together with the flag and chooses the background colour
        /// while the row is not primarily selected.
        /// </summary>
        public void SetSecondarySelected(bool state, Relationship relationship = Relationship.None)
        {
            IsSecondarySelected = state;
            SelectionRelationship = relationship;
            RaiseOnValueChanged();
        }


        public virtual void SetupDragAndDropSender()
        {
        }

        public virtual void SetupDragAndDropReceiver()
        {
        }

        /// <summary>
        /// Only the sender is toggled; the receiver is left as it is.
        /// </summary>
        public void SetDragAndDropEnabled(bool enabled)
        {
            if (enabled)
            {
                dragAndDropSender.Enable();
            }
            else
            {
                dragAndDropSender.Disable();
            }
        }

        public bool CanHaveChildren { get; protected set; }

        public void RaiseChildCountChanged(int childCountDiff)
        {
            onChildCountChanged?.Invoke(this, childCountDiff);
        }

        protected void RequestContextMenu()
        {
            onRequestContextMenuItems?.Invoke(this, value);
        }

        /// <summary>
        /// These two raise the same events as the row itself, but with a value supplied by the
        /// subclass instead of value.
        /// </summary>
        protected void RequestExplicitValueContextMenu(ISceneOutlinerItem explicitValue)
        {
            onRequestContextMenuItems?.Invoke(this, explicitValue);
        }

        protected void RequestExplicitDoubleClick(ISceneOutlinerItem explicitValue)
        {
            onDoubleClick?.Invoke(this, explicitValue);
        }


        /// <summary>
        /// Returns the unselected background when the row is primarily selected or not secondarily
        /// selected. Otherwise, Parent and Related map to their own tags and None falls back to
        /// unselected. An undefined enum value throws.
        /// </summary>
        protected virtual UIColorTags GetOverrideBackgroundColorTag()
        {
            if (isSelected || !IsSecondarySelected)
            {
                return UIColorTags.UnselectedBackground;
            }

            return SelectionRelationship switch
            {
                Relationship.None => UIColorTags.UnselectedBackground,
                Relationship.Parent => UIColorTags.SelectedBackgroundParent,
                Relationship.Related => UIColorTags.SelectedBackgroundRelated,
                _ => throw new System.NotImplementedException(SelectionRelationship.ToString())
            };
        }

        /// <summary>
        /// Checks in this order: disconnected first (semitransparent text when unselected, a
        /// disabled selected colour when selected), then any selection, then attached, then normal.
        /// For example, an attached, connected, secondarily selected row gets SelectedForeground,
        /// not InputDevicePaired.
        /// </summary>
        protected Color GetLabelColor(bool isAttached = false, bool isDisconnected = false)
        {
            if (isDisconnected)
            {
                if (!_hasAnySelectedState)
                {
                    return StudioColorManager.GetColor(UIColorTags.PrimaryTextNormalSemitransparent);
                }

                return StudioColorManager.GetColor(UIColorTags.SelectedForegroundDisabled);
            }

            if (_hasAnySelectedState)
            {
                return StudioColorManager.GetColor(UIColorTags.SelectedForeground);
            }

            if (isAttached)
            {
                return StudioColorManager.GetColor(UIColorTags.InputDevicePaired);
            }

            return StudioColorManager.GetColor(UIColorTags.PrimaryTextNormal);
        }

        /// <summary>
        /// Follows the same order as GetLabelColor but uses icon colour tags. Disconnected rows are
        /// semitransparent unless selected.
        /// </summary>
        protected Color GetIconColor(bool isAttached = false, bool isDisconnected = false)
        {
            if (isDisconnected)
            {
                if (!_hasAnySelectedState)
                {
                    return StudioColorManager.GetColor(UIColorTags.TitleIconNormalSemitransparent);
                }

                return StudioColorManager.GetColor(UIColorTags.SelectedForegroundDisabled);
            }

            if (_hasAnySelectedState)
            {
                return StudioColorManager.GetColor(UIColorTags.SelectedForeground);
            }

            return StudioColorManager.GetColor(UIColorTags.TitleIcon);
        }

        protected Color GetAttachedEntryIconColor(bool isDisconnected)
        {
            return GetIconColor(true, isDisconnected);
        }


        public override string displayName => value.Name;
        public virtual string TooltipText => null;
        public virtual bool HasIconsLeft { get; protected set; }
        public bool IsBeingRenamed { get; protected set; }
        public bool IsDragAndDropSender { get; protected set; }
        public bool IsDragAndDropReceiver { get; protected set; }
        public bool HasContextMenu { get; protected set; }

        /// <summary>
        /// True only when the computed background tag differs from UnselectedBackground, meaning a
        /// secondarily selected row with a Parent or Related relationship.
        /// </summary>
        public bool ShowOverrideBackground => _overrideBackgroundColorTag != UIColorTags.UnselectedBackground;
        /// <summary>
        /// False when value is null as well as when the item is not interactable.
        /// </summary>
        public bool IsInteractable => value is { IsInteractable: true };
        public float CanvasGroupAlpha => UiUtilities.GetInteractableAlpha(IsInteractable);
        public virtual Color LabelColor => GetLabelColor();
        public virtual Color IconColor => GetIconColor();
        public Color OverrideBackgroundColor => StudioColorManager.GetColor(_overrideBackgroundColorTag);

        /// <summary>
        /// Recomputed on every read, so it always follows the current selection state.
        /// </summary>
        private UIColorTags _overrideBackgroundColorTag => GetOverrideBackgroundColorTag();
    }
}
