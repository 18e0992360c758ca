/*
 * Observable graph range: the four time and height bounds forward their change events as a single
 * onValueChanged, and Dispose removes those handlers. Scroll intensity, starting at 1, is not
 * forwarded. Heights can only be set as a pair that passes a span check.
 */
using System;
using UnityEngine;

namespace Studio2.Scripts.Models.Sources.Graph.GraphSettings
{
    public abstract class BaseGraphSettings : IGraphSettings, IDisposable
    {
        public EventVariable<float> minTime { get; private set; } = new EventVariable<float>();
        public EventVariable<float> maxTime { get; private set; } = new EventVariable<float>();
        public EventVariable<float> minHeight { get; private set; } = new EventVariable<float>();
        public EventVariable<float> maxHeight { get; private set; } = new EventVariable<float>();
        public EventVariable<float> graphScrollIntensity { get; set; } = new EventVariable<float>(1);
        /// <summary>
        /// Computed from the current values on each read, so they never go stale.
        /// </summary>
        public float totalDuration => maxTime - minTime;
        public float totalHeight => maxHeight - minHeight;
        private const float upperLimitForDistanceBetweenMinHeightAndMaxHeight = 100;
        public event EventHandler onValueChanged;

        protected BaseGraphSettings()
        {
            minTime.onValueChanged += OnValueChanged;
            maxTime.onValueChanged += OnValueChanged;
            minHeight.onValueChanged += OnValueChanged;
            maxHeight.onValueChanged += OnValueChanged;
        }

        public void Dispose()
        {
            minTime.onValueChanged -= OnValueChanged;
            maxTime.onValueChanged -= OnValueChanged;
            minHeight.onValueChanged -= OnValueChanged;
            maxHeight.onValueChanged -= OnValueChanged;
        }

        public void SetMinTime(float v) => minTime.Value = v;
        public void SetMaxTime(float v) => maxTime.Value = v;
        public void SetHeightValues(float minHeight, float maxHeight)
        {
            // Accepted only when max exceeds min by less than 100: (-2, 2) passes, while (3, 1)
            // and (-60, 60) are silently ignored. Min is set before max, and each setter can raise
            // its own event.
            if (maxHeight > minHeight && Mathf.Abs(minHeight - maxHeight) < upperLimitForDistanceBetweenMinHeightAndMaxHeight)
            {
                SetMinHeight(minHeight);
                SetMaxHeight(maxHeight);
            }
        }
        private void OnValueChanged(object sender, float e) => onValueChanged?.Invoke(this, EventArgs.Empty);
        private void SetMinHeight(float v) => minHeight.Value = v;
        private void SetMaxHeight(float v) => maxHeight.Value = v;
    }
}
