/*
 * On each update, copies the target's world position, anchors and offsets onto the panel so it
 * takes the target's rectangle. With no target assigned, the panel is left alone.
 */
using UnityEngine;

namespace Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels.Hooks
{
    public class FloatingPanelHookFitInTarget : global::Jalvorix.Smartsuit.Studio.FloatingPanelHook
    {
        [SerializeField]
        private RectTransform _target;
        protected override void UpdatePanelPosition()
        {
            if (_target == null)
                return;

            panel.transform.position = _target.position;

            panel.PanelTransform.anchorMin = _target.anchorMin;
            panel.PanelTransform.anchorMax = _target.anchorMax;
            panel.PanelTransform.offsetMin = _target.offsetMin;
            panel.PanelTransform.offsetMax = _target.offsetMax;
        }
    }
}
