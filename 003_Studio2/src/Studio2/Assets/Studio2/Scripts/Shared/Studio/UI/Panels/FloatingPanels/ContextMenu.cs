using Jalvorix.Core.AttributesAndCustomDrawers.Scripts.AttributesAndDrawers.Core;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels.FloatingPanelShared;
using Studio.Scripts.Shared.DragAndDrop;
using Studio.Scripts.SimpleDlls;
using Studio2.Scripts.Controllers.InputSystem;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.DependencyInjection.TransientHierarchyInjection;
using Studio2.Scripts.InfoContent;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Views.UI.ContextMenu;
using Studio2.Scripts.Views.UI.ObjectPool.ViewWithData;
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
