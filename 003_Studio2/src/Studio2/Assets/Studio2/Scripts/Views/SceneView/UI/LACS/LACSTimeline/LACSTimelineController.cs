using System.Diagnostics.CodeAnalysis;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels.FloatingPanelShared;
using Studio.Scripts.Shared.DragAndDrop;
using Studio.Scripts.Studio.Footlock;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.DependencyInjection.TransientHierarchyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Panels.FloatingPanels.Generic;
using Studio2.Scripts.Panels.FloatingPanels.Libraries.BottomBarPopup;
using Studio2.Scripts.Jalvorix.UI.UndoSystem.Actions;
using Studio2.Scripts.Utils;
using Studio2.Scripts.Views.SceneView.RightPanel.ActionOnLibraryAsset;
using Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LACSTimelineMVP;
using Jalvorix.Core.AttributesAndCustomDrawers.Scripts.AttributesAndDrawers.Core;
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
