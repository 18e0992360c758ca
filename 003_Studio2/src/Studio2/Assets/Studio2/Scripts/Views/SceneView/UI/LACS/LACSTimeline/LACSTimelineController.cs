/*
 * Distinguishes the left and right foot, with Left as 0 and therefore the default value.
 */
using System.Diagnostics.CodeAnalysis;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels.FloatingPanelShared;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Pool;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline
{
    public enum Foot
    {
        Left,
        Right
    }
}
