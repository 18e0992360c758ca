/*
 * Base hook for panels that mirror the hook's rectangle. Subclasses place the hook in
 * UpdateHookPosition, and UpdatePanelPosition copies the hook's pivot, anchors and world position
 * onto the panel. Width always follows the hook; height follows only when UpdateHeight is set.
 */
using UnityEngine;

namespace Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels
{
    public abstract class FloatingPanelHookAnchored : global::Jalvorix.Smartsuit.Studio.FloatingPanelHook
    {
        public bool UpdateHeight;

        protected abstract override void UpdateHookPosition();

        protected override void UpdatePanelPosition()
        {
            panel.PanelTransform.pivot = hookTransform.pivot;
            panel.PanelTransform.anchorMin = hookTransform.anchorMin;
            panel.PanelTransform.anchorMax = hookTransform.anchorMax;
            panel.PanelTransform.position = hookTransform.position;
            if (UpdateHeight)
                panel.PanelTransform.sizeDelta = hookTransform.sizeDelta;
            else
                panel.PanelTransform.sizeDelta = new Vector2(hookTransform.sizeDelta.x, panel.PanelTransform.sizeDelta.y);
        }
    }
}
