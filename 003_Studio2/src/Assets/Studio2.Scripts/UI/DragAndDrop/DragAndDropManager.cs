/*
 * Coordinates drag-and-drop between senders and receivers. Senders register through AddSender, and
 * the manager listens to their picked, dropped and cancelled events; receivers register through
 * AddReceiver. On a pick it records the sender, asks each registered receiver whether it accepts
 * that sender, marks the accepting ones valid, and shows a snapshot of the sender that follows the
 * mouse. On a drop, the first valid receiver that reports the pointer over it handles the
 * operation. The valid set is then cleared and the drag state reset, the same way a cancel ends a
 * drag.
 */
using Assets.Studio2.Scripts.Managers;
using Entities.Abstractions.Generics;
using System;
using System.Collections.Generic;
using Studio.Scripts.Jalvorix.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.UI.DragAndDrop
{
    public class DragAndDropManager : MonoBehaviour
    {
        private readonly EventList<DragAndDropSender> _senders = new EventList<DragAndDropSender>();
        /// <summary>
        /// Its add and remove events are hooked in Awake, so a receiver registered mid-drag can
        /// still be made valid and a removed one leaves the valid set.
        /// </summary>
        private readonly EventList<DragAndDropReceiverBase> _receivers = new EventList<DragAndDropReceiverBase>();
        /// <summary>
        /// Subset of _receivers that accept the current sender; each member has had SetAsValid
        /// called on it and gets ClearFromValid when the drag ends.
        /// </summary>
        private readonly EventList<DragAndDropReceiverBase> _currentValidReceivers = new EventList<DragAndDropReceiverBase>();

        [SerializeField] private GameObject receiverHighlighterPrefab = default;
        [SerializeField] private GameObject pickedObjectIndicatorPrefab = default;
        /// <summary>
        /// Created on the first pick and reused afterwards; it is deactivated, not destroyed,
        /// between drags.
        /// </summary>
        private GameObject _pickedObjectIndicator;
        private DragAndDropFollowMouseBehaviour _pickedObjectBehaviour;
        /// <summary>
        /// Snapshot texture of the current sender; it is destroyed when the drag state resets, so
        /// each pick creates a fresh one.
        /// </summary>
        private Texture2D _pickedObjectImage;

        public bool IsDragging { get; private set; }
        public DragAndDropSender dragAndDropSender { get; private set; }

        private void Awake()
        {
            // Hooked here and unhooked in OnDestroy, so the list's events reach this manager only
            // while it exists.
            _receivers.onItemAdded += Receivers_onItemAdded;
            _receivers.onItemRemoved += Receivers_onItemRemoved;
        }

        private void OnDestroy()
        {
            _receivers.onItemAdded -= Receivers_onItemAdded;
            _receivers.onItemRemoved -= Receivers_onItemRemoved;
        }

        public void AddSender(DragAndDropSender sender)
        {
            // Duplicate registrations are ignored, so the three handlers are attached at most once
            // per sender.
            if (!_senders.Contains(sender))
            {
                _senders.Add(sender);

                sender.onObjectPicked += Sender_onObjectPicked;
                sender.onObjectDropped += Sender_onObjectDropped;
                sender.onDragCancelled += Sender_onDragCancelled;
            }
        }
        public void AddReceiver(DragAndDropReceiverBase receiver)
        {
            if (!_receivers.Contains(receiver))
                _receivers.Add(receiver);
        }
        
        public void RemoveSender(DragAndDropSender sender)
        {
            if (_senders.Contains(sender))
            {
                _senders.Remove(sender);

                sender.onObjectPicked -= Sender_onObjectPicked;
                sender.onObjectDropped -= Sender_onObjectDropped;
                sender.onDragCancelled -= Sender_onDragCancelled;
            }
        }
        public void RemoveReceiver(DragAndDropReceiverBase receiver)
        {
            if (_receivers.Contains(receiver))
                _receivers.Remove(receiver);
        }

        /// <summary>
        /// The sender carried in the event arguments is the one delivered to the receiver, not the
        /// raw event source object.
        /// </summary>
        private void Sender_onObjectDropped(object sender, ObjectDroppedEventArgs e)
        {
            OnObjectDropped(e.Sender);
        }

        private void Sender_onDragCancelled(object sender, EventArgs e)
        {
            CancelDrag();
        }

        private void Sender_onObjectPicked(object sender, ObjectPickedEventArgs e)
        {
            OnObjectPicked(e);
        }

        /// <summary>
        /// Keeps the valid set a subset of the registered receivers, so a drop never reaches a
        /// receiver that was removed.
        /// </summary>
        private void Receivers_onItemRemoved(object sender, DragAndDropReceiverBase removedReceiver)
        {
            if (_currentValidReceivers.Contains(removedReceiver))
                _currentValidReceivers.Remove(removedReceiver);
        }
        /// <summary>
        /// A receiver registered during a drag is tested against the current sender right away, so
        /// it joins the valid set as if it had existed at pick time.
        /// </summary>
        private void Receivers_onItemAdded(object sender, DragAndDropReceiverBase newReceiver)
        {
            if (IsDragging && newReceiver.PickedObjectCanBeReceived(dragAndDropSender))
                SetupReceiverAsValid(newReceiver);
        }

        public GameObject GetReceiverHighlighterPrefab()
        {
            return receiverHighlighterPrefab;
        }

        private void OnObjectPicked(ObjectPickedEventArgs objectPickedEventArgs)
        {
            // A new pick while a drag is active clears the previous drag first, so only one sender
            // is tracked at a time.
            if (IsDragging)
                CancelDrag();

            // Stored before receivers are checked, so receivers added later in the drag are tested
            // against this same sender.
            dragAndDropSender = objectPickedEventArgs.Sender;
            IsDragging = true;

            CheckAndSetupValidReceiversForSender(objectPickedEventArgs.Sender);

            ShowPickedObject(objectPickedEventArgs);

            StudioMouseCursorManager.SetCursorState(MouseCursorState.DRAG_AND_DROP_DRAGGING, true);
        }

        private void OnObjectDropped(DragAndDropSender sender)
        {
            // Only the first valid receiver with the pointer over it handles the drop; if none has
            // it, the drop just ends the drag.
            foreach (DragAndDropReceiverBase receiver in _currentValidReceivers)
            {
                if (receiver.hasPointerInFocusAndCanReceive)
                {
                    receiver.HandleReceiveOperation(sender);
                    break;
                }
            }
            // Highlights and drag state are cleared whether or not a receiver took the drop.
            CancelDrag();

            StudioMouseCursorManager.SetCursorState(MouseCursorState.DEFAULT, false);
        }

        private void CancelDrag()
        {
            // Every valid receiver gets ClearFromValid before the list is emptied, so no highlight
            // or focus state is left behind.
            ClearCurrentValidReceivers();

            ResetDragStateParameters();
        }

        private void ClearCurrentValidReceivers()
        {
            foreach (DragAndDropReceiverBase receiver in _currentValidReceivers)
            {
                receiver.ClearFromValid();
            }
            _currentValidReceivers.Clear();
        }
        private void CheckAndSetupValidReceiversForSender(DragAndDropSender sender)
        {
            foreach (DragAndDropReceiverBase receiver in _receivers)
            {
                if (receiver.PickedObjectCanBeReceived(sender))
                    SetupReceiverAsValid(receiver);
            }
        }
        private void SetupReceiverAsValid(DragAndDropReceiverBase receiver)
        {
            _currentValidReceivers.Add(receiver);
            receiver.SetAsValid();
        }

        private void ResetDragStateParameters()
        {
            IsDragging = false;
            dragAndDropSender = null;
            HidePickedObject();
        }

        private void CreatePickedObjectIndicator()
        {
            // Parented to the manager's transform, so the indicator sits in the manager's
            // hierarchy.
            _pickedObjectIndicator = Instantiate(pickedObjectIndicatorPrefab, transform);
            _pickedObjectBehaviour = _pickedObjectIndicator.GetComponent<DragAndDropFollowMouseBehaviour>();
        }
        private void ShowPickedObject(ObjectPickedEventArgs objectPickedEventArgs)
        {
            if (_pickedObjectIndicator == null)
                CreatePickedObjectIndicator();
            
            // The snapshot is taken in a coroutine at the end of the frame, because ReadPixels
            // reads the rendered screen, which is only complete then.
            StartCoroutine(SetSenderSnapshotAtEndOfFrame(objectPickedEventArgs.Sender, objectPickedEventArgs.MousePositionNormalizedInRectTransform));
        }
        private void HidePickedObject()
        {
            // Destroying the texture frees the previous pick's snapshot; the indicator object
            // itself is kept for reuse.
            _pickedObjectIndicator.SetActive(false);
            Destroy(_pickedObjectImage);
        }

        private Texture2D GetPickedObjectImage(DragAndDropSender sender)
        {
            // The rect from GetWorldRect sets the texture size, truncated to whole pixels, and the
            // screen region that ReadPixels copies.
            var senderScreenSpaceRect = UnityHelper.GetRectTransform(sender).GetWorldRect(true);
            
            // RGB24 without mipmaps, so the snapshot has no alpha channel.
            _pickedObjectImage = new Texture2D((int)senderScreenSpaceRect.width, (int)senderScreenSpaceRect.height, TextureFormat.RGB24, false);
            _pickedObjectImage.ReadPixels(senderScreenSpaceRect, 0, 0);
            // Apply uploads the pixels that were read, so the sprite built from this texture shows
            // them.
            _pickedObjectImage.Apply();
            return _pickedObjectImage;
        }

        private void SetPickedObjectImage(DragAndDropSender sender, Vector2 pickedPosition)
        {
            // Uses the UIScaler instance's scale factor and falls back to the CanvasScaler in the
            // parents when no instance exists.
            var canvasScaler = UIScaler.instance != null
                ? UIScaler.instance.scaleFactor
                : GetComponentInParent<CanvasScaler>().scaleFactor;
            
            _pickedObjectBehaviour.SetObjectImageParameters(GetPickedObjectImage(sender), pickedPosition, canvasScaler);
        }

        private System.Collections.IEnumerator SetSenderSnapshotAtEndOfFrame(DragAndDropSender sender, Vector2 pickedPosition)
        {
            // Waiting for the end of the frame lets rendering finish before the screen pixels are
            // read.
            yield return new WaitForEndOfFrame();
            // Reactivated here because HidePickedObject deactivates the indicator at the end of
            // every drag.
            _pickedObjectIndicator.SetActive(true);
            SetPickedObjectImage(sender, pickedPosition);
        }
    }
}
