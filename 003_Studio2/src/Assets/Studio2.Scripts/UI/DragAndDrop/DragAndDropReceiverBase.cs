/*
 * Base receiver that registers with the drag-and-drop manager, tracks which object types it
 * accepts and reacts to the manager's validity changes. Initialize finds the manager, registers
 * with it and converts the accepted flags into an int array; the manager then calls SetAsValid or
 * ClearFromValid as drags start and end. A drop is matched by intersecting the sender's type ints
 * with this receiver's, and one operation event is raised per shared type. Only receivers that
 * call SetupHighlighter get an overlay, whose alpha follows the hidden, semi and full states.
 */
using System;
using Assets.Studio2.Scripts.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.UI.DragAndDrop
{
    public class DragAndDropReceiverBase : MonoBehaviour
    {
        [SerializeField] private DragAndDropObjectType validType = default;
        /// <summary>
        /// validType split into separate flag ints, rebuilt on every change to validType and read
        /// by GetTypeMatches, so Initialize or a setter must run before any sender is checked.
        /// </summary>
        private int[] validTypeIntArray;

        private DragAndDropManager dragAndDropManager;

        #region Highlighting
        private GameObject highlighterGameobject;
        private Image highlighterImage;
        #endregion
        private bool hasInitialized = false;

        public event EventHandler<bool> onReceiverIsValidUpdated;
        public event EventHandler<DragAndDropOperationEventArgs> onDragAndDropOperationReceived;

        public bool hasPointerInFocusAndCanReceive { get; protected set; }

        protected bool isDragging = false;
        protected bool canReceiveSenderType = false;

        #region Initializing

        /// <summary>
        /// Unregisters only if Initialize ran, since otherwise the manager reference was never set.
        /// </summary>
        private void OnDestroy()
        {
            if (hasInitialized)
                dragAndDropManager.RemoveReceiver(this);
        }

        #endregion

        #region Visuals
        public void HighlightReceiver()
        {
            // Setting both flags lets a subclass's pointer-enter handling mark this receiver as
            // the drop target.
            isDragging = true;
            canReceiveSenderType = true;

            if (highlighterGameobject != null)
                SetHighlighterVisual(HighlighterState.SEMI);
        }
        public void DehighlightReceiver()
        {
            isDragging = false;
            canReceiveSenderType = false;
            // Focus is cleared as well, so a later drop cannot choose this receiver after its drag
            // ended.
            hasPointerInFocusAndCanReceive = false;

            if (highlighterGameobject != null)
                SetHighlighterVisual(HighlighterState.HIDDEN);
        }
        #endregion

        #region Valid Types get/set
        public DragAndDropObjectType GetReceiverValidTypes()
        {
            return validType;
        }
        public void SetReceiverValidTypes(DragAndDropObjectType validTypes)
        {
            validType = validTypes;
            validTypeIntArray = DragAndDropUtilities.GetValueIntArrayFromEnum(validType);
        }
        public void ToggleReceiverFlags(DragAndDropObjectType flagsToToggle)
        {
            // XOR flips each given flag, e.g. toggling ENTITY on a value that has ENTITY clears
            // it, and toggling it again sets it.
            validType ^= flagsToToggle;
            validTypeIntArray = DragAndDropUtilities.GetValueIntArrayFromEnum(validType);
        }
        #endregion
        #region Handling of state

        public virtual void Initialize()
        {
            dragAndDropManager = FindObjectOfType<DragAndDropManager>();
            dragAndDropManager.AddReceiver(this);
            validTypeIntArray = DragAndDropUtilities.GetValueIntArrayFromEnum(validType);

            hasInitialized = true;
        }

        public virtual void SetAsValid()
        {
            onReceiverIsValidUpdated?.Invoke(this, true);
            HighlightReceiver();
        }
        public virtual void ClearFromValid()
        {
            onReceiverIsValidUpdated?.Invoke(this, false);
            DehighlightReceiver();
        }
        #endregion

        #region Operation helper methods
        public bool PickedObjectCanBeReceived(DragAndDropSender sender)
        {
            if (sender == null)
                return false;

            // Accepts if at least one type int is shared, e.g. sender ints [A, B] against valid
            // ints [B] give one match, so the result is true.
            return GetTypeMatches(sender).Length != 0;
        }
        public void HandleReceiveOperation(DragAndDropSender sender)
        {
            var typeMatches = GetTypeMatches(sender);

            // Raises one event per shared type, so a sender that carries two accepted types
            // triggers two operations on the same drop, each with its own operationType.
            foreach (int typeInt in typeMatches)
            {
                DragAndDropObjectType matchedType = DragAndDropUtilities.GetEnumTypeFromInt(typeInt);
                DragAndDropOperationEventArgs eventArgs = new DragAndDropOperationEventArgs(sender, this, matchedType);

                onDragAndDropOperationReceived?.Invoke(this, eventArgs);
            }
        }
        #endregion
        #region Visuals helper methods

        protected void SetHighlighterVisual(HighlighterState inputState)
        {
            // HIDDEN only deactivates the overlay and leaves its colour as it was.
            if(inputState == HighlighterState.HIDDEN)
            {
                highlighterGameobject.SetActive(false);
                return;
            }

            highlighterGameobject.SetActive(true);

            //Set alpha
            var imageColor = highlighterImage.color;
            // Only alpha changes and the prefab's colour is kept, with 0.1 for SEMI and 0.3 for
            // FULL.
            switch (inputState)
            {
                case HighlighterState.HIDDEN:
                    imageColor.a = 0.0f;
                    break;
                case HighlighterState.SEMI:
                    imageColor.a = 0.1f;
                    break;
                case HighlighterState.FULL:
                    imageColor.a = 0.3f;
                    break;
                default:
                    imageColor.a = 0.0f;
                    break;
            }

            highlighterImage.color = imageColor;
        }
        protected void SetupHighlighter()
        {
            // Needs Initialize to have run first, because the prefab comes from the manager it
            // found.
            highlighterGameobject = Instantiate(dragAndDropManager.GetReceiverHighlighterPrefab());
            highlighterGameobject.transform.SetParent(transform);

            highlighterGameobject.transform.localScale = Vector3.one;
            // As the last sibling, the overlay draws on top of the receiver's other children.
            highlighterGameobject.transform.SetAsLastSibling();

            var highlighterRect = highlighterGameobject.GetComponent<RectTransform>();
            // Anchors stretch to the parent with zero offsets, so the overlay covers exactly the
            // receiver's rect.
            highlighterRect.anchorMin = Vector2.zero;
            highlighterRect.anchorMax = Vector2.one;
            highlighterRect.sizeDelta = Vector2.zero;
            highlighterRect.offsetMin = new Vector2(0f, 0f);
            highlighterRect.offsetMax = new Vector2(0f, 0f);

            highlighterImage = highlighterGameobject.GetComponent<Image>();

            // Starts hidden until the manager marks this receiver valid.
            SetHighlighterVisual(HighlighterState.HIDDEN);
        }

        #endregion

        private int[] GetTypeMatches(DragAndDropSender sender)
        {
            System.Collections.Generic.List<int> typeMatches = new System.Collections.Generic.List<int>();

            // Copied into a list only so Contains can be used; the result keeps the order of the
            // sender's array.
            var validTypesList = new System.Collections.Generic.List<int>(validTypeIntArray);

            foreach (int typeInt in sender.senderTypeIntArray)
            {
                if (validTypesList.Contains(typeInt))
                    typeMatches.Add(typeInt);
            }

            return typeMatches.ToArray();
        }
    }
}
