/*
 * Connects the playhead widget to the timeline. Changes of the playhead time are re-raised as
 * onPlayHeadChanged with this manager as sender, and a press on the slider becomes onPauseRequest.
 * The other direction, size, line height and current time, goes back to the playhead.
 */
using System;
using EntityTypes;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline
{
    public class TimelinePlayheadManager : MonoBehaviour
    {
        [SerializeField]
        private LACSPlayHead playHead;

        [SerializeField]
        private RectTransform SliderLineHandle;
        
        private RectTransform rectTransform;
        
        public event EventHandler<float> onPlayHeadChanged;
        public event EventHandler onPauseRequest;

        private void Awake()
        {
            // The rect transform is cached once, because UpdateVisuals resizes it on each call.
            rectTransform = UnityHelper.GetRectTransform(transform);

            playHead.onPlayheadChanged += PlayHead_onPlayheadChanged;
            playHead.onSliderDown += PlayHead_onSliderDown;
        }

        private void OnDestroy()
        {
            playHead.onPlayheadChanged -= PlayHead_onPlayheadChanged;
            playHead.onSliderDown -= PlayHead_onSliderDown;
        }

        private void PlayHead_onPlayheadChanged(object sender, float e)
        {
            onPlayHeadChanged?.Invoke(this, e);
        }

        private void PlayHead_onSliderDown(object sender, EventArgs e)
        {
            onPauseRequest?.Invoke(this, EventArgs.Empty);
        }

        public void UpdateVisuals(float width, float height, TimeLong currentTime)
        {
            // Only the width changes, and the height stays as set in the layout. Setting
            // offsetMin.y to -height makes the slider line reach height pixels downward, so it
            // spans the given height.
            rectTransform.sizeDelta = new Vector2(width, rectTransform.sizeDelta.y);
            SliderLineHandle.offsetMin = new Vector2(SliderLineHandle.offsetMin.x, -height);

            // The time is set after the resize, so the playhead is placed on the new width.
            UpdateTime(currentTime);
        }

        public void UpdateTime(TimeLong currentTime)
        {
            playHead.UpdateTime(currentTime);
        }

        /// <summary>Puts the playhead at the player's time, as a fraction of the shown time.</summary>
        public void SetNormalizedTime(float normalizedTime) => playHead.SetSliderValue(normalizedTime);
    }
}
