/*
 * Draggable source that turns EventSystem drag callbacks into picked and dropped events for the
 * manager. Initialize finds the manager, registers with it, caches the sender type flags as ints
 * and enables dragging; until then, picks and drops are ignored. The object to deliver is set
 * through the setters or the argument overloads, and receivers read it from the matching property.
 * Hovering shows a pickable cursor while no drag is in progress, and destroying the sender
 * mid-drag raises a cancel so the manager can clear its state.
 */
using System;
using Assets.Studio2.Scripts.Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using Entities;
using Entities.Animation.Actions.LiveActions;
using Entities.Animation.ClipPlayer;

namespace Assets.Studio2.Scripts.UI.DragAndDrop
{
    public class DragAndDropSender : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private DragAndDropObjectType senderType = default;

        private DragAndDropManager _dragAndDropManager;
        /// <summary>
        /// True between a fired pick and its drop, so each drag sends at most one pick and one
        /// drop.
        /// </summary>
        private bool _isDragging;
        private bool _hasInitialized;

        private bool _isEnabled;
        /// <summary>
        /// Set only when the hover cursor was applied, so OnDisable resets the cursor only in that
        /// case.
        /// </summary>
        private bool _isHovered;

        public event EventHandler<ObjectPickedEventArgs> onObjectPicked;
        public event EventHandler<ObjectDroppedEventArgs> onObjectDropped;
        public event EventHandler onDragCancelled;

        public Entity EntityObjectToSend { get; private set; }
        public BodyCaptureLiveAction BodyCaptureLiveActionToSend { get; private set; }
        public SmartgloveLiveAction SmartgloveLiveActionToSend { get; private set; }
        public FaceCaptureLiveAction FaceCaptureLiveActionToSend { get; private set; }
        public IClipPlayer ClipPlayerToSend { get; private set; }
        public Entity CharacterObjectToSend { get; private set; }

        /// <summary>
        /// Sender flags split into separate ints, built in Initialize; receivers intersect these
        /// with their own.
        /// </summary>
        public int[] senderTypeIntArray { get; private set; }

        private void OnDestroy()
        {
            if (_hasInitialized)
            {
                // When destroyed mid-drag, the cursor is forced back and a cancel lets the manager
                // clear highlights and the indicator.
                if (_isDragging)
                {
                    ResetCursor(true);
                    onDragCancelled?.Invoke(this, EventArgs.Empty);
                }
            
                _dragAndDropManager.RemoveSender(this);
            }
        }

        private void OnDisable()
        {
            // Reset cursor if disabled while hovering the item
            if (_isHovered)
                StudioMouseCursorManager.SetCursorState(MouseCursorState.DEFAULT, false);
        }

        #region Drag Event
        public void OnBeginDrag(PointerEventData eventData)
        {
            // OnEndDrag applies the same enabled check, so picks and drops fire only while the
            // sender is enabled.
            if (_isEnabled && !_isDragging)
                FireObjectPicked();
        }
        /// <summary>
        /// Left empty, but EventSystem sends begin and end drag only to objects that also handle
        /// drag.
        /// </summary>
        public void OnDrag(PointerEventData eventData) {}
        public void OnEndDrag(PointerEventData eventData)
        {
            if (_isEnabled && _isDragging)
                FireObjectDropped();
        }
        #endregion
        #region Pointer Events
        public void OnPointerEnter(PointerEventData eventData)
        {
            // The hover cursor is skipped during any drag, so it does not override the dragging or
            // droppable cursor.
            if (_isEnabled && !_dragAndDropManager.IsDragging)
            {
                StudioMouseCursorManager.SetCursorState(MouseCursorState.DRAG_AND_DROP_PICKABLE, false);
                _isHovered = true;
            }
        }
        public void OnPointerExit(PointerEventData eventData)
        {
            if (_isEnabled && !_dragAndDropManager.IsDragging)
            {
                StudioMouseCursorManager.SetCursorState(MouseCursorState.DEFAULT, false);
                _isHovered = false;
            }
        }
        #endregion
        #region Setters & getters
        public DragAndDropObjectType GetSenderType()
        {
            return senderType;
        }
        public void SetEntityObject(Entity entity)
        {
            EntityObjectToSend = entity;
        }
        public void SetBodyCaptureLiveAction(BodyCaptureLiveAction action)
        {
            BodyCaptureLiveActionToSend = action;
        }
        public void SetSmartgloveLiveAction(SmartgloveLiveAction action)
        {
            SmartgloveLiveActionToSend = action;
        }
        public void SetFaceCaptureLiveAction(FaceCaptureLiveAction action)
        {
            FaceCaptureLiveActionToSend = action;
        }
        public void SetClipPlayer(IClipPlayer clipPlayer)
        {
            ClipPlayerToSend = clipPlayer;
        }
        public void SetCharacterObject(Entity entityCharacter)
        {
            CharacterObjectToSend = entityCharacter;
        }
        #endregion
        #region Handling of state

        public void Initialize()
        {
            _dragAndDropManager = FindObjectOfType<DragAndDropManager>();
            _dragAndDropManager.AddSender(this);
            // Built from the serialized senderType, or from the type the argument overload set
            // just before.
            senderTypeIntArray = DragAndDropUtilities.GetValueIntArrayFromEnum(senderType);

            _hasInitialized = true;
            
            // Every Initialize call enables the sender, undoing an earlier Disable.
            Enable();
        }
        
        /// <summary>
        /// Sets the type and every payload, nulls included, before registering, so earlier payloads
        /// are replaced.
        /// </summary>
        public void Initialize(DragAndDropObjectType senderTypes, Entity entity = null, BodyCaptureLiveAction suitLiveAction = null, SmartgloveLiveAction gloveLiveAction = null, FaceCaptureLiveAction faceLiveAction = null, IClipPlayer clipPlayer = null, Entity character = null)
        {
            SetSenderType(senderTypes);
            SetEntityObject(entity);
            SetBodyCaptureLiveAction(suitLiveAction);
            SetSmartgloveLiveAction(gloveLiveAction);
            SetFaceCaptureLiveAction(faceLiveAction);
            SetClipPlayer(clipPlayer);
            SetCharacterObject(character);
            Initialize();
        }
        
        public void Initialize(DragAndDropSenderInitializationArgs args)
        {
            Initialize(args.senderTypes, args.entity, args.suitLiveAction, args.gloveLiveAction, args.faceLiveAction, args.clipPlayer, args.character);
        }

        public void Disable()
        {
            _isEnabled = false;
        }
        
        public void Enable()
        {
            _isEnabled = true;
        }

        public void ResetCursor(bool forceReset = false)
        {
            StudioMouseCursorManager.SetCursorState(MouseCursorState.DEFAULT, forceReset);
        }

        private void SetSenderType(DragAndDropObjectType _senderType)
        {
            senderType = _senderType;
        }
        #endregion

        #region Picked Dropped Events
        private void FireObjectPicked()
        {
            // An uninitialized sender has no manager subscription and no type ints, so nothing
            // fires.
            if (!_hasInitialized)
                return;
            
            _isDragging = true;
            onObjectPicked?.Invoke(this, new ObjectPickedEventArgs(this, GetMousePositionNormalizedInRectTransform()));
        }
        private void FireObjectDropped()
        {
            if (!_hasInitialized)
                return;
            
            _isDragging = false;
            onObjectDropped?.Invoke(this, new ObjectDroppedEventArgs(this));
        }
        #endregion

        private Vector2 GetMousePositionNormalizedInRectTransform()
        {
            var senderTransform = UnityHelper.GetRectTransform(this);

            // Offset of the mouse from the sender's position, divided by lossy scale to give local
            // units. E.g. with a centred pivot, a rect from -50 width 100 and the mouse 25 pixels
            // to the right at scale 1, x becomes (25+50)/100 = 0.75.
            Vector2 mousePosToRectTransformCenter = new Vector2(Input.mousePosition.x, Input.mousePosition.y)
                                                    - new Vector2(senderTransform.position.x, senderTransform.position.y);
            mousePosToRectTransformCenter = new Vector2(mousePosToRectTransformCenter.x / senderTransform.lossyScale.x, mousePosToRectTransformCenter.y / senderTransform.lossyScale.y);

            // PointToNormalized maps the local point into 0..1 over the rect, clamped at the
            // edges.
            return Rect.PointToNormalized(senderTransform.rect, mousePosToRectTransformCenter);
        }
    }
}
