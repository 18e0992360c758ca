using System;
using Jalvorix.Core.AttributesAndCustomDrawers.Scripts.AttributesAndDrawers.Core;
using Jalvorix.Smartsuit.Studio;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels.FloatingPanelShared;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.DependencyInjection.TransientHierarchyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Views.UI.InfoContent;
using Studio2.Scripts.Views.UI.ObjectPool.View;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.Views.SceneView.RightPanel
{
    [Serializable]
    public enum SceneViewRightPanelTabsEnum
    {
        Debug,
        Details,
        LiveForward,
        Export,
        SceneHistory
    }
}
