/*
 * An interface for elements with a settable desired layout height and a read-only actual layout
 * height.
 */
using Studio.Scripts.Jalvorix.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels
{
    public interface IWantToKnowMySize
    {
        float DesiredLayoutHeight { get; set; }
        float ActualLayoutHeight { get; }
    }
}
