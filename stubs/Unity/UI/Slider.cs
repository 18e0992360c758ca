// Stands in for UnityEngine.UI.Slider and Scrollbar: the value is kept within 0..1 and a change fires
// onValueChanged.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        float valueField;
        /// <summary>
        /// The range is fixed at 0..1, while Unity's minValue, maxValue and wholeNumbers can change
        /// it.
        /// </summary>
        const float min = 0, max = 1;
        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public float value { get => valueField; set => Set(value, true); }
        public void SetValueWithoutNotify(float input) => Set(input, false);

        void Set(float input, bool notify)
        {
            var v = Mathf.Clamp(input, min, max);
            if (v == valueField) return;
            valueField = v;
            if (notify) onValueChanged.Invoke(v);
        }
    }

    public class Scrollbar : Selectable
    {
        [Serializable] public class ScrollEvent : UnityEvent<float> { }

        float valueField, sizeField = 0.2f;
        public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();
        public float size { get => sizeField; set => sizeField = Mathf.Clamp01(value); }
        public float value
        {
            get => valueField;
            set { var v = Mathf.Clamp01(value); if (v == valueField) return; valueField = v; onValueChanged.Invoke(v); }
        }
    }
}
