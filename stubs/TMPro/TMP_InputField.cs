// Stands in for TMPro.TMP_InputField: a click focuses it; while focused, the characters the host types
// (UnityEngine.Input.TypeText) go into the text each frame, firing onValueChanged; Enter fires onSubmit
// and ends the edit (onEndEdit), as losing the selection or being disabled does. Setting text from code fires onValueChanged too, unless without notify.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{

    public class TMP_InputField : Selectable, IPointerClickHandler
    {
        public enum ContentType { Standard, Password = 7 }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        string textValue = "";
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public ContentType contentType { get; set; }
        public Color caretColor { get; set; } = Color.white;
        public Color selectionColor { get; set; } = new Color(0.66f, 0.8f, 1f, 0.75f);
        public bool isFocused { get; private set; }

        public string text { get => textValue; set => Set(value, true); }
        public void SetTextWithoutNotify(string input) => Set(input, false);

        void Set(string input, bool notify)
        {
            input ??= "";
            if (input == textValue) return;
            textValue = input;
            if (notify) onValueChanged.Invoke(textValue);
        }

        /// <summary>Nothing is drawn: there is no label to bring up to date.</summary>
        public void ForceLabelUpdate() { }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) OnSelect(eventData);
        }

        public override void OnSelect(BaseEventData eventData)
        {
            base.OnSelect(eventData);
            if (isFocused) return;
            isFocused = true;
            EventSystem.current?.SetSelectedGameObject(gameObject);
            onSelect.Invoke(textValue);
        }

        /// <summary>Losing the selection ends the edit.</summary>
        public override void OnDeselect(BaseEventData eventData)
        {
            base.OnDeselect(eventData);
            EndEdit();
        }

        /// <summary>Disabled (its panel closed), it ends the edit, as Unity's DeactivateInputField does.</summary>
        protected override void OnDisable()
        {
            base.OnDisable();
            EndEdit();
        }

        void EndEdit()
        {
            if (!isFocused) return;
            isFocused = false;
            if (EventSystem.current?.currentSelectedGameObject == gameObject) EventSystem.current.SetSelectedGameObject(null);
            onEndEdit.Invoke(textValue);
        }

        public override void Select() => OnSelect(null);

        protected virtual void LateUpdate()
        {
            if (!isFocused) return;
            foreach (var c in Input.inputString)
            {
                if (c == '\n' || c == '\r') { onSubmit.Invoke(textValue); EndEdit(); return; }
                if (c == '\b') { if (textValue.Length > 0) text = textValue.Substring(0, textValue.Length - 1); }
                else text = textValue + c;
            }
        }
    }
}
