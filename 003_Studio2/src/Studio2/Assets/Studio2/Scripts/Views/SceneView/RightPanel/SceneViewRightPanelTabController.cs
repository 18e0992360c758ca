/*
 * Tabs of the scene view's right panel, numbered 0 to 4 in declaration order, so Debug is 0 and
 * SceneHistory is 4. Reordering the members changes their numbers.
 */
using System;
using Jalvorix.Smartsuit.Studio;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels.FloatingPanelShared;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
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
