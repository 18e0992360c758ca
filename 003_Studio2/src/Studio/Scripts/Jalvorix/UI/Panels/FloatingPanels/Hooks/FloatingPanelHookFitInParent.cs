/*
 * Reparents the panel under _destinationParent and stretches it to fill that parent, with anchors
 * at the parent's corners and zero offsets.
 */
using UnityEngine;

namespace Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels.Hooks
{
    public class FloatingPanelHookFitInParent : global::Jalvorix.Smartsuit.Studio.FloatingPanelHook
    {
        [SerializeField]
        private Transform _destinationParent;

        protected override void UpdatePanelPosition()
        {
            // Once the panel is under the destination parent, later updates do nothing, so the
            // fill layout is only set on the move.
            if (panel.transform.parent == _destinationParent)
                return;
            panel.transform.SetParent(_destinationParent);

            panel.PanelTransform.anchorMin = Vector2.zero;
            panel.PanelTransform.anchorMax = Vector2.one;
            panel.PanelTransform.offsetMin = Vector2.zero;
            panel.PanelTransform.offsetMax = Vector2.zero;
        }
    }
}
