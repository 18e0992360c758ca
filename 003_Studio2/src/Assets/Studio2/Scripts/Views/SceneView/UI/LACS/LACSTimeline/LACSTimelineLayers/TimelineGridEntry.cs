/*
 * Holds one grid line's time and shows it as a label.
 */
using TMPro;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline
{
    public class TimelineGridEntry : DataViewEntryWithProperty<GridEntryData>
    {
        protected override void OnEntryStart()
        {
            base.OnEntryStart();

            RaiseOnValueChanged();
        }

        protected override string ViewName => value.time.ToString();

        /// <summary>
        /// Shows at most two decimals, with no trailing zeros: 3 shows as "3", 2.5 as "2.5" and
        /// 1.234 as "1.23".
        /// </summary>
        public string ShownTime => $"{value.time:0.##}";
    }

    public class GridEntryData
    {
        public float time;

        public GridEntryData(float t)
        {
            time = t;
        }
    }
}
