/*
 * Drives one row of the curve list in the graph view: it holds a TimeCurveContainer and builds the
 * per-value sub-entries shown under it. When the row starts, it subscribes to the container's
 * visibility and to sub-entry toggle clicks, then rebuilds its entry list from the curve's type.
 * Visibility toggles from the row or its sub-entries are reported upward through
 * onGraphVisibilityToggleClick, and the view is refreshed after each change.
 * CurveSingleValueEntryContainer ties a sub-entry to the container whose colour, name and
 * visibility it reflects.
 */
using Entities.Abstractions.Generics;
using System;
using UnityEngine;
using Entities.Animation.AnimXCurves;

namespace Assets.Studio2.Scripts.Views.GraphView.UI
{
    public class GraphViewCurveEntry : DataViewEntryWithProperty<TimeCurveContainer>
    {
        [SerializeField] CurveSingleValueEntryManager entryManager;

        public event EventHandler<TimeCurveContainer> onGraphVisibilityToggleClick;

        public readonly EventList<CurveSingleValueEntryContainer> entries = new EventList<CurveSingleValueEntryContainer>();

        /// <summary>
        /// Removes the same two handlers OnEntryStart attached, so a destroyed row stops reacting
        /// to the shared container.
        /// </summary>
        public override void OnEntryDestroyed()
        {
            base.OnEntryDestroyed();
            value.visible.onValueChanged -= Visible_onValueChanged;
            entryManager.onSingleValueEntryVisibilityToggleClick -= EntryManager_onSingleValueEntryVisibilityToggleClick;
        }


        protected override void OnEntryStart()
        {
            base.OnEntryStart();
        
            entryManager.onSingleValueEntryVisibilityToggleClick += EntryManager_onSingleValueEntryVisibilityToggleClick;
        
            value.visible.onValueChanged += Visible_onValueChanged;
        
            // Cleared first so a restarted row does not keep sub-entries from an earlier start.
            entries.Clear();
            CreateElementContainers();
        }

        void CreateElementContainers()
        {
            // Matched by exact runtime type, so a subclass of FloatCurve or QuaternionCurve takes
            // neither branch. Float curves get a padding of 0 and quaternion curves a padding of
            // 20.
            if (value.curveType == typeof(FloatCurve))
            {
                entries.Add(new CurveSingleValueEntryContainer(value, CurveEntryType.LinearTimeFloat));
                entryManager.SetLayoutLeftPadding(0);
                RaiseOnValueChanged();
            }
            else if (value.curveType == typeof(QuaternionCurve))
            {
                entryManager.SetLayoutLeftPadding(20);
                RaiseOnValueChanged();
            }
        }

        public void SetSpacingFromSelectionDot(int leftPadding)
        {
            entryManager.SetSpacingFromSelectionDot(leftPadding);
        }

        void Visible_onValueChanged(object sender, bool e)
        {
            entryManager.SetVisibilityState(e);
        }

        void EntryManager_onSingleValueEntryVisibilityToggleClick(object sender, CurveSingleValueEntryContainer e)
        {
            // A sub-entry bound to a component curve reports that curve; otherwise the whole
            // parent container is reported.
            if (e.specificCurve != null)
                onGraphVisibilityToggleClick?.Invoke(this, e.specificCurve);
            else
                onGraphVisibilityToggleClick?.Invoke(this, e.parentCurveContainer);
            RaiseOnValueChanged();
        }

        protected override string ViewName => value.name;
        /// <summary>
        /// True only for quaternion curves, the type laid out with indented sub-values.
        /// </summary>
        public bool IsCompositeElement => value.curveType == typeof(QuaternionCurve);
        public string GraphName => value.shortName;

        public void ToggleGraphVisiblity()
        {
            // The flag is flipped before the event fires, so listeners already see the new state.
            value.visible.Value = !value.visible.Value;
            onGraphVisibilityToggleClick?.Invoke(this, value);
            RaiseOnValueChanged();
        }
    }

    /// <summary>
    /// Binds one list sub-entry to a curve container. For the quaternion entry type, colour, name
    /// and visibility come from specificCurve; for every other type they come from
    /// parentCurveContainer.
    /// </summary>
    public class CurveSingleValueEntryContainer
    {
        public TimeCurveContainer parentCurveContainer;
        public TimeCurveContainer specificCurve;

        public bool isQuaternionCurve => curveEntryType == CurveEntryType.LinearTimeQuaternion;
        public Color graphColor => isQuaternionCurve ? specificCurve.graphColor : parentCurveContainer.graphColor;
        public string name => isQuaternionCurve ? specificCurve.name : parentCurveContainer.name;

        public readonly EventVariable<bool> isVisible = new EventVariable<bool>();
        public CurveEntryType curveEntryType;

        /// <summary>
        /// Leaves specificCurve null, which suits non-quaternion types since they read only
        /// parentCurveContainer.
        /// </summary>
        public CurveSingleValueEntryContainer(TimeCurveContainer parentCurve, CurveEntryType curveEntryType)
        {
            this.parentCurveContainer = parentCurve;
            this.curveEntryType = curveEntryType;
        }

        public CurveSingleValueEntryContainer(TimeCurveContainer parentCurve, TimeCurveContainer specificCurve, CurveEntryType curveEntryType)
        {
            this.parentCurveContainer = parentCurve;
            this.specificCurve = specificCurve;
            this.curveEntryType = curveEntryType;
        }


        /// <summary>
        /// Sets the sub-entry's own flag, then the matching container's visible flag, so the
        /// curve's state follows this sub-entry.
        /// </summary>
        public void SetVisibility(bool visibility)
        {
            isVisible.Value = visibility;
            if (isQuaternionCurve)
                specificCurve.visible.Value = visibility;
            else
                parentCurveContainer.visible.Value = visibility;
        }
    }
}
