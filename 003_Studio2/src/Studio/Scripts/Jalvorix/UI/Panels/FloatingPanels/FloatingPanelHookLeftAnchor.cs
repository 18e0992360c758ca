/*
 * Pins the hook's top-right corner to the screen's right edge, distanceFromTop canvas units below
 * the top, and stretches its height down to the positionBottom marker. Panels that implement
 * IWantToKnowMySize are also given that height.
 */
using UnityEngine;

namespace Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels
{
    public class FloatingPanelHookLeftAnchor : FloatingPanelHookAnchored
    {
        [SerializeField]
        float distanceFromTop;
        [SerializeField]
        RectTransform positionBottom;
        protected override void UpdateHookPosition()
        {
            hookTransform.pivot = new Vector2(1, 1);
            hookTransform.position = new Vector3(Screen.width, Screen.height - distanceFromTop * uIScaler.scaleFactor.Value);
            // Converts the marker's pixel height into canvas units. It is clamped at 0, so a
            // marker below the screen never stretches the hook past the bottom edge.
            var bottomBorder = Mathf.Max(0,positionBottom.position.y / uIScaler.scaleFactor.Value);
            // Height in canvas units. For example, with Screen.height 2160, scale 2,
            // distanceFromTop 50 and positionBottom at y 200 (a border of 100), the hook is 1080 -
            // 50 - 100 = 930 tall.
            var stretchDistance = Screen.height / uIScaler.scaleFactor.Value - distanceFromTop - bottomBorder;
            hookTransform.sizeDelta = new Vector2(hookTransform.sizeDelta.x, stretchDistance);
            if (panel is IWantToKnowMySize knowsSize)
                knowsSize.DesiredLayoutHeight = stretchDistance;
        }
    }
}
