/*
 * Forwards Unity UI pointer enter/exit and drag callbacks to MouseEvent fields set in the
 * inspector, and tracks hover and drag state for subclasses. Drag callbacks are filtered by
 * inputButton unless it is ANY; hover callbacks are not. While a drag is running, pointer exit is
 * held back. Ending a drag raises drag-end and then exit, so listeners always see an exit after a
 * drag, even if the pointer is still over the object.
 */
using Studio2.Scripts.UI.MouseBehaviours;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Studio.Scripts.Jalvorix.UI.Panels.StudioEvents {
    public class MouseHoverDragBehaviour
        : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        [SerializeField]
        private MouseEvent _onPointerEnter;

        [SerializeField]
        private MouseEvent _onPointerExit;

        [SerializeField]
        private MouseEvent _onDragBegin;

        [SerializeField]
        private MouseEvent _onDrag;

        [SerializeField]
        private MouseEvent _onDragEnd;

        [SerializeField]
        private InputButton inputButton = InputButton.ANY;

        /// <summary>
        /// Set only by drag begin and end events that pass the button filter.
        /// </summary>
        protected bool IsDragging { get; private set; }
        protected bool IsHovering { get; private set; }

        public virtual void OnPointerEnter(PointerEventData eventData) {
            IsHovering = true;
            _onPointerEnter.Invoke(eventData);
        }

        public virtual void OnPointerExit(PointerEventData eventData) {
            IsHovering = false;
            if (!IsDragging)
            {
                _onPointerExit.Invoke(eventData);
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // The cast compares the button by its underlying enum value.
            if ((inputButton != InputButton.ANY) && eventData.button != (PointerEventData.InputButton)inputButton)
            {
                return;
            }

            IsDragging = true;
            _onDragBegin.Invoke(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if ((inputButton != InputButton.ANY) && eventData.button != (PointerEventData.InputButton)inputButton)
            {
                return;
            }

            _onDrag.Invoke(eventData);
        }

        public void OnEndDrag(PointerEventData eventData) {
            if ((inputButton != InputButton.ANY) && eventData.button != (PointerEventData.InputButton)inputButton)
            {
                return;
            }

            IsDragging = false;
            _onDragEnd.Invoke(eventData);
            // Sent even when IsHovering is still true, because OnPointerExit suppressed the exit
            // during the drag.
            _onPointerExit.Invoke(eventData);
        }
    }
}
