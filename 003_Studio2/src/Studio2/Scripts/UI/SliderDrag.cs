/*
 * When the pointer is released on this object, sends the assigned slider's current value through
 * onSliderEndDrag.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Studio2.Scripts.UI
{
    public class SliderDrag : MonoBehaviour, IPointerUpHandler
    {
        [SerializeField]
        private Slider slider;

        public event EventHandler<float> onSliderEndDrag;

        public void OnPointerUp(PointerEventData eventData)
        {
            onSliderEndDrag?.Invoke(this, slider.value);
        }
    }
}
