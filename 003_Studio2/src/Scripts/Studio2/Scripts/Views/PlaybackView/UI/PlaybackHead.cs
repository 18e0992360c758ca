/*
 * Turns a UI slider into a playback head: a pointer press raises a click event and then a time
 * update, and slider value changes become time updates. A one-shot flag lets one update through,
 * then blocks updates until SetSliderValue rearms it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Studio2.Scripts.Views.PlaybackView.UI
{
    public class PlaybackHead : MonoBehaviour, IPointerDownHandler
    {
        [SerializeField]
        private Slider slider;

        public event EventHandler onPlaybackHeadClicked;
        public event EventHandler<float> onAnimationTimeUpdated;

        void Start()
        {
            slider.onValueChanged.AddListener(UpdateAnimationTime);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            onPlaybackHeadClicked?.Invoke(this, EventArgs.Empty);
            UpdateAnimationTime(slider.value);
        }

        public void SetSliderValue(float value)
        {
            slider.value = value;
            // The flag is rearmed only after the assignment above, so any time update that the
            // assignment triggers still sees the flag's earlier state.
            updateAnimation = true;
        }


        private bool updateAnimation = true;
        private void UpdateAnimationTime(float time)
        {
            if(updateAnimation)
            {
                updateAnimation = false;
                onAnimationTimeUpdated?.Invoke(this, time);
            }
        }
    }
}
