// Stands in for UnityEngine.UI.Toggle and ToggleGroup: isOn flips on a click and fires onValueChanged;
// in a group that does not allow all off, turning one on turns the others off.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        bool isOnValue;
        ToggleGroup groupValue;
        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();
        public Graphic graphic { get; set; }

        public ToggleGroup group
        {
            get => groupValue;
            set { groupValue?.toggles.Remove(this); groupValue = value; value?.toggles.Add(this); if (isOnValue) value?.NotifyOn(this); }
        }

        public bool isOn { get => isOnValue; set => Set(value, true); }
        public void SetIsOnWithoutNotify(bool value) => Set(value, false);

        void Set(bool value, bool notify)
        {
            if (isOnValue == value) return;
            if (!value && groupValue != null && !groupValue.allowSwitchOff && groupValue.toggles.Count(t => t.isOnValue) == 1) return;
            isOnValue = value;
            if (value) groupValue?.NotifyOn(this);
            if (graphic != null) graphic.enabled = value;
            if (notify) onValueChanged.Invoke(value);
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        internal readonly List<Toggle> toggles = new List<Toggle>();
        public bool allowSwitchOff { get; set; }

        internal void NotifyOn(Toggle on)
        {
            foreach (var t in toggles.ToList()) if (t != on) t.isOn = false;
        }
    }
}
