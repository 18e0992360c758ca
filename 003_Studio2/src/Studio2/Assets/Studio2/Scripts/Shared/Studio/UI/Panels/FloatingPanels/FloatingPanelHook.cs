using Studio.Scripts.Jalvorix.UI.Panels.StudioEvents;
using UnityEngine;
using UnityEngine.UI;
using Studio.Scripts.Jalvorix.UI.Panels;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels.FloatingPanelShared;
using Jalvorix.Core.AttributesAndCustomDrawers.Scripts.AttributesAndDrawers.Core;

namespace Studio.Scripts.Jalvorix.UI.Panels.StudioEvents
{
    public enum InputButton
    {
        LEFT, RIGHT, MIDDLE, ANY
    }
}
