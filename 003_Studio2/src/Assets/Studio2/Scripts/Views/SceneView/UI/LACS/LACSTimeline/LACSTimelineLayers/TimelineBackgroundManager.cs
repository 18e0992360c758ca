/*
 * Draws the timeline grid for the visible time span. It picks how many grid lines fall in each
 * second from the zoom level, rebuilds one grid entry per line from the view's start time, and
 * spaces them with a horizontal layout group. One frame later it passes the grid's width and line
 * spacing to the shader helper.
 */
using System.Collections;
using System.Runtime.ExceptionServices;
using Entities.Abstractions.Generics;
using Studio2.Scripts.Models;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline
{
    public class TimelineBackgroundManager : EntryGenericInstancer<TimelineGridEntry>
    {
        [SerializeField]
        private HorizontalLayoutGroup layoutGroup;

        [SerializeField]
        private TimelineGridDrawHelper gridDrawHelper;

        private float _totalWidth;
        [SerializeField]
        private float pixelsPerSecond=0;
        private int _viewTimeStart=0;
        private float _localWidth=0;

        private float _timelineDivision = 1;

        #region MonoFunctions

        protected override void Awake()
        {
            base.Awake();
            // The entry list is created by its field initializer, so it already exists when it is
            // bound here as the data source.
            SetDataSource(_timelineGridEntries);
        }

        private void OnEnable()
        {
            SetGridLines();
        }

        #endregion

        #region Editing

        public void UpdateVisuals(float viewStartTime, float pps, float viewWidth)
        {
            // The start time is rounded to whole seconds, so 2.6 becomes 3 and the labels start on
            // an integer.
            _viewTimeStart = Mathf.RoundToInt(viewStartTime);
            _totalWidth = viewWidth;
            pixelsPerSecond = pps;

            // When the object is inactive only the values are stored, and OnEnable builds the grid
            // later.
            if (gameObject.activeInHierarchy)
            {
                SetGridLines();
            }
        }

        private void SetGridLines()
        {
            #region VisualRelatedConstants

            // The higher the zoom, the more lines per second: 200 pps falls in the over 120 band
            // and gives 1 line per second, while 900 pps gives 10.
            if (pixelsPerSecond > 850)
            {
                _timelineDivision = 10;
            }
            else if (pixelsPerSecond > 330)
            {
                _timelineDivision = 5;
            }
            else if (pixelsPerSecond > 300)
            {
                _timelineDivision = 2;
            }
            else if (pixelsPerSecond > 120)
            {
                _timelineDivision = 1;
            }
            else if (pixelsPerSecond > 60)
            {
                _timelineDivision = .5f;
            }
            else if (pixelsPerSecond > 24)
            {
                _timelineDivision = .2f;
            }
            else
            {
                _timelineDivision = .1f;
            }

            #endregion

            layoutGroup.spacing = pixelsPerSecond / _timelineDivision;

            // At 200 pps, division 1 and a 1000 pixel view, the count is ceil((5 + 1) * 1) + 1 = 7
            // entries 200 pixels apart. That covers 1200 pixels, one second more than the view.
            var listCount = Mathf.CeilToInt(((_totalWidth / pixelsPerSecond) + 1) * _timelineDivision) + 1;

            _localWidth = ((listCount - 1) * (pixelsPerSecond / _timelineDivision));

            _timelineGridEntries.Clear();

            var time = 0f;
            for (int i = 0; i < listCount; i++)
            {
                var entry = new GridEntryData(_viewTimeStart+time);
                _timelineGridEntries.Add(entry);
                time += 1 / _timelineDivision;
            }

            // wait for a single frame, for UIs to update, then update grids
            StartCoroutine(WaitForUIUpdateAndUpdateGridShaderValues());
        }

        private IEnumerator WaitForUIUpdateAndUpdateGridShaderValues()
        {
            yield return null;

            gridDrawHelper.UpdateTimelineBackgroundValues(_localWidth, pixelsPerSecond / _timelineDivision);
        }

        private readonly EventList<GridEntryData> _timelineGridEntries = new EventList<GridEntryData>();

        #endregion
    }
}
