using System;

namespace Studio2.Scripts.Models.Sources.Graph.GraphSettings {
    public interface IGraphSettings {
        event EventHandler onValueChanged;
        EventVariable<float> minTime { get; }
        EventVariable<float> maxTime { get; }
        EventVariable<float> minHeight { get; }
        EventVariable<float> maxHeight { get; }
        /// <summary>
        /// The only property with a setter; assigning replaces the whole EventVariable, not just
        /// its value.
        /// </summary>
        EventVariable<float> graphScrollIntensity { get; set; }
        
        /// <summary>
        /// <para> minHeight - maxHeight </para>
        /// </summary>
        float totalHeight { get; }
        
        /// <summary>
        /// <para>maxTime - minTime</para>
        /// </summary>
        float totalDuration { get; }

        /// <summary>
        /// Also sets totalHeight
        /// </summary>
        void SetHeightValues(float minHeight, float maxHeight);

        /// <summary>
        /// Also sets totalDuration
        /// </summary>
        void SetMinTime(float v);

        /// <summary>
        /// Also sets totalDuration
        /// </summary>
        void SetMaxTime(float v);
    }
}
