/*
 * List entry for one layer container and its curves. A container without a layer holds only
 * actions: its curves always count as open and child entries get no left padding. A real layer
 * indents its children by leftPaddingForChildElements and is open only after it is toggled. Curve
 * visibility changes from the child manager are raised again to this entry's listeners.
 */
using System;
using Assets.Studio2.Scripts.Views.GraphView;
using Entities.Abstractions.Generics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Studio2.Scripts.Views.GraphView.UI
{
    public class GraphViewTopLevelEntry : DataViewEntryWithProperty<LayerContainer>
    {
        [HeaderAttribute("UI Values")]
        [SerializeField] private int leftPaddingForChildElements;

        [HeaderAttribute("References")]
        [SerializeField] private GraphViewCurveEntryElementsManager curveEntryElementsManager;

        private bool isOpen = false;

        public event EventHandler<TimeCurveContainer> onCurveLayerEntryVisibilityChange;

        protected override string ViewName => value.name;

        void Start()
        {
            RaiseOnValueChanged();
        }

        protected override void OnEntryStart()
        {
            base.OnEntryStart();
            curveEntryElementsManager.onCurveEntryVisibilityChange += CurveEntryElementsManager_onCurveEntryVisibilityChange;
            onValueChanged += GraphViewLayerEntry_onValueChanged;
            // Applies the padding now; later value changes apply it again through
            // GraphViewLayerEntry_onValueChanged.
            SetCorrectPaddingForChildObjects();
        }

        public override void OnEntryDestroyed()
        {
            base.OnEntryDestroyed();
            curveEntryElementsManager.onCurveEntryVisibilityChange -= CurveEntryElementsManager_onCurveEntryVisibilityChange;
            onValueChanged -= GraphViewLayerEntry_onValueChanged;
        }

        private void GraphViewLayerEntry_onValueChanged(object sender, EventArgs e)
        {
            SetCorrectPaddingForChildObjects();
        }

        private void SetCorrectPaddingForChildObjects()
        {
            if (value.layer != null)
            {
                curveEntryElementsManager.SetLeftPadding(leftPaddingForChildElements);
            }
            else
            {
                curveEntryElementsManager.SetLeftPadding(0);
            }
        }

        private void CurveEntryElementsManager_onCurveEntryVisibilityChange(object sender, TimeCurveContainer e)
        {
            // Forwards the original sender, not this entry.
            onCurveLayerEntryVisibilityChange?.Invoke(sender, e);
        }

        public bool IsOnlyActions => value.layer == null;
        public EventList<TimeCurveContainer> Curves => value.timeCurves;
        public bool IsCurvesContainerOpen => isOpen || IsOnlyActions;

        public string LayerName => ViewName;

        /// <summary>
        /// Raising the change lets listeners read IsCurvesContainerOpen again; for action-only
        /// containers it stays true whatever isOpen is.
        /// </summary>
        public void ToggleOpenClosedState()
        {
            isOpen = !isOpen;
            RaiseOnValueChanged();
        }
    }
}
