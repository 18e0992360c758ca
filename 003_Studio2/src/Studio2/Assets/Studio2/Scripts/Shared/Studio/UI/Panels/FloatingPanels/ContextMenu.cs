/*
 * An interface for controls whose snapping is switched on or off with SetSnapping and read back
 * with GetSnapping.
 */
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels.FloatingPanelShared;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.InfoContent;
using Studio2.Scripts.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Jalvorix.Smartsuit.Studio
{
    public interface IControlSnapping
    {
        void SetSnapping(bool value);
        bool GetSnapping();
    }
}
