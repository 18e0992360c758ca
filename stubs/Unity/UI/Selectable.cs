// Stands in for UnityEngine.UI.Selectable, ColorBlock, Navigation and Button: a control that is interactable
// or not, tracks hover, press and selection (and tells its state transition), and (Button) fires onClick when clicked while active and interactable.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;
        internal static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f), pressedColor = new Color(0.78f, 0.78f, 0.78f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f), disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f),
            colorMultiplier = 1, fadeDuration = 0.1f,
        };
    }

    public struct Navigation
    {
        public enum Mode { None = 0 }
        public Mode mode { get; set; }
    }

    public class Selectable : UIBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, ISelectHandler, IDeselectHandler
    {
        public enum Transition { None = 0, ColorTint = 1 }
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }

        bool interactableValue = true, hasSelection;
        /// <summary>
        /// Turning interactable off keeps the selection here, while Unity clears the EventSystem's
        /// selection.
        /// </summary>
        public bool interactable { get => interactableValue; set { interactableValue = value; Evaluate(false); } }
        public Navigation navigation { get; set; }
        /// <summary>
        /// Colours and transition are held but never applied here, unlike Unity, which tints the
        /// target graphic.
        /// </summary>
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public Transition transition { get; set; } = Transition.ColorTint;
        protected bool isPointerInside { get; private set; }
        protected bool isPointerDown { get; private set; }

        protected SelectionState currentSelectionState
            => !IsInteractable() ? SelectionState.Disabled : isPointerDown ? SelectionState.Pressed
             : hasSelection ? SelectionState.Selected : isPointerInside ? SelectionState.Highlighted : SelectionState.Normal;

        protected override void OnEnable() => Evaluate(true);

        void Evaluate(bool instant)
        {
            if (gameObject != null && isActiveAndEnabled) DoStateTransition(currentSelectionState, instant);
        }

        /// <summary>Where a control shows its state; the plain control has no graphic to show it on.</summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant) { }

        public virtual void OnSelect(BaseEventData eventData) { hasSelection = true; Evaluate(false); }
        public virtual void OnDeselect(BaseEventData eventData) { hasSelection = false; Evaluate(false); }

        public virtual bool IsInteractable()
        {
            // Every ancestor CanvasGroup counts here, while Unity stops climbing at a group with
            // ignoreParentGroups.
            for (var t = transform; t != null; t = t.parent)
            {
                var g = t.GetComponent<CanvasGroup>();
                if (g != null && !g.interactable) return false;
            }
            return interactableValue;
        }

        public virtual void Select() => EventSystem.current?.SetSelectedGameObject(gameObject);

        public virtual void OnPointerEnter(PointerEventData eventData) { isPointerInside = true; Evaluate(false); }
        public virtual void OnPointerExit(PointerEventData eventData) { isPointerInside = false; Evaluate(false); }
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            // Unity skips selecting when the navigation mode is None, but here any interactable
            // control is selected on press.
            if (IsInteractable()) Select();
            isPointerDown = true;
            Evaluate(false);
        }
        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            isPointerDown = false;
            Evaluate(false);
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
            onClick.Invoke();
        }
    }
}
