/*
 * Moves the panel to the hook's world position only on the axes enabled by axisX and axisY. On a
 * disabled axis it takes the panel's current coordinate back, so the panel stays where it is along
 * that axis.
 */
using UnityEngine;

namespace Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels
{
    public class FloatingPanelHookAxis : global::Jalvorix.Smartsuit.Studio.FloatingPanelHook
    {
        [SerializeField]
        bool axisX;
        [SerializeField]
        bool axisY;

        protected override void UpdatePanelPosition()
        {
            var pos = hookTransform.position;
            if (!axisX)
                pos.x = panel.PanelTransform.position.x;
            if (!axisY)
                pos.y = panel.PanelTransform.position.y;
            panel.transform.position = pos;
        }
    }
}
