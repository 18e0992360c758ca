/*
 * Slider-driven playhead: user changes to the slider raise onPlayheadChanged at most once, until
 * SetSliderValue sets the slider silently and re-arms the event. Pressing the playhead also raises
 * onSliderDown. UpdateTime only rewrites the handle label.
 */
using EntityTypes;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline
{
    public class LACSPlayHead : MonoBehaviour, IPointerDownHandler
    {
        [SerializeField] Slider slider;
        [SerializeField] TextMeshProUGUI handleText;
        /// <summary>
        /// Gate for onPlayheadChanged: cleared once the event fires, set again only by
        /// SetSliderValue.
        /// </summary>
        bool updateAnimation = true;

        public event EventHandler<float> onPlayheadChanged;
        public event EventHandler onSliderDown;

        private void Start()
        {
            slider.onValueChanged.AddListener(UpdateAnimationTime);
        }

        private void OnDestroy()
        {
            slider.onValueChanged.RemoveListener(UpdateAnimationTime);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            onSliderDown?.Invoke(this, EventArgs.Empty);
            // Resends the current value so a click without a drag still raises onPlayheadChanged,
            // if the gate is open.
            UpdateAnimationTime(slider.value);
        }

        public void SetSliderValue(float value)
        {
            // Without notify, this call never reaches UpdateAnimationTime itself.
            slider.SetValueWithoutNotify(value);
            updateAnimation = true;
        }

        private void UpdateAnimationTime(float time)
        {
            if (updateAnimation)
            {
                updateAnimation = false;
                onPlayheadChanged?.Invoke(this, time);
            }
        }

        public void UpdateTime(TimeLong currentTime)
        {
            handleText.text = currentTime.ToString();
        }
    }
}
