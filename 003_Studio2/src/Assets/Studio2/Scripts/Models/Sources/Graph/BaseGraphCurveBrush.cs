/*
 * Base for graph brushes that draw one animation curve. It takes its name and color from a
 * TimeCurveContainer and caches the curve's key times in seconds for key lookups. Subclasses set
 * curveContainer and name first, then derive componentName and shortName from the dotted name and
 * copy the color. DirtyBrush bumps a refresh counter on the main thread, and RefreshID returns
 * that counter so callers can notice changes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Assets.Studio2.Scripts.Views.GraphView;
using Entities.Animation.AnimXCurves;
using Studio2.Scripts.Views.GraphView;
using Studio2.Scripts.Views.GraphView.UI;
using UnityEngine;
using StudioRuntimes;

namespace Studio2.Scripts.Models.Sources.Graph
{
    [System.Serializable]
    public abstract class BaseGraphCurveBrush : IRelativeBrush
    {
        public TimeCurveContainer curveContainer { get; protected set; }
        public IAnimationCurve curve => curveContainer.curve;
        public string name { get; protected set; }
        public string shortName { get; protected set; }
        public Color graphColor { get; private set; } = Color.white;
        public override string ToString() => name;

        public string componentName { get; protected set; }
        public EventVariable<bool> visible = new EventVariable<bool>(false);
        public EventVariable<bool> highlight = new EventVariable<bool>(true);

        protected bool filling;

        protected uint refreshID;
        protected List<float> keyTimes = new List<float>();
        protected int currentKeyTimeIndex;

        public abstract int GetKeyIndex(GraphKey key);
        /// <summary>
        /// Rebuilds the cache from the curve and rewinds the scan cursor, so it must run before
        /// each new pass of HasKeyInTimeApproximately.
        /// </summary>
        public virtual void UpdateKeyTimes()
        {
            keyTimes.Clear();
            for (int i = 0; i < curve.keyCount; i++)
            {
                keyTimes.Add(curve.GetKeyTime(i).GetSeconds());
            }

            currentKeyTimeIndex = 0;
        }

        protected void AssignColorToGraphBrush()
        {
            graphColor = curveContainer.graphColor;
        }

        protected string GetComponentName()
        {
            return GetSplitComponentName(out var index)[index];
        }

        protected string GetShortName()
        {
            var splitName = GetSplitComponentName(out var index);
            var builder = new StringBuilder();
            for (int i = index; i < splitName.Length; i++)
                builder.Append(splitName[i]).Append(".");
            // Drops the trailing dot; at least one segment is always appended, since index lies
            // inside the array.
            builder.Length--;

            return builder.ToString();
        }

        private string[] GetSplitComponentName(out int index)
        {
            string[] splitName = name.Split('.');
            string header = splitName[0];
            index = 0;
            while (header.StartsWith("@"))
            {
                index++;
                header = splitName[index];
            }

            return splitName;
        }

        public uint RefreshID()
        {
            return refreshID;
        }

        protected void DirtyBrush()
        {
            AsyncThread.RunOnMainThread(() => { refreshID++; });
        }

        public abstract float GetColumnHeight(uint index, float relativeColumn);

        public Color32 GetColumnColor(uint index, float relativeColumn)
        {
            return graphColor;
        }

        public bool UseFilling()
        {
            return filling;
        }

        public float GetZeroHeight()
        {
            return 0.5f;
        }

        /// <summary>
        /// Scans forward from a cursor that never moves back, so calls need rising times and keys
        /// in ascending order. With keys [1.0, 2.0], time 0.97 gives true because 0.03 &lt; 0.05,
        /// while time 1.5 steps past 1.0, stops at 2.0 and gives false.
        /// </summary>
        public bool HasKeyInTimeApproximately(float time, float startTime, float endTime)
        {
            bool result = false;

            while (currentKeyTimeIndex < keyTimes.Count)
            {
                if (Mathf.Abs(time - keyTimes[currentKeyTimeIndex]) < 0.05f)
                    return true;
                if (keyTimes[currentKeyTimeIndex] > time)
                    break;
                currentKeyTimeIndex++;
            }

            return result;
        }
    }
}
