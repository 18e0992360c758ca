/*
 * Input button choices: LEFT is 0, RIGHT is 1, MIDDLE is 2 and ANY is 3. The enum is not a flags
 * enum, so ANY is a value of its own.
 */
using Studio.Scripts.Jalvorix.UI.Panels.StudioEvents;
using UnityEngine;
using UnityEngine.UI;
using Studio.Scripts.Jalvorix.UI.Panels;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels.FloatingPanelShared;

namespace Studio.Scripts.Jalvorix.UI.Panels.StudioEvents
{
    public enum InputButton
    {
        LEFT, RIGHT, MIDDLE, ANY
    }
}
