using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels.FloatingPanelShared;
using Production.Scripts.Studio2.Scripts.DeviceManagerLibrary;
using Studio.Scripts.Studio.Footlock;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Jalvorix.UI.UndoSystem.Actions;
using Studio2.Scripts.Views.SceneView.RightPanel.ActionOnLibraryAsset;
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.UI;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.LACS.LACSTimeline.LACSTimelineMVP
{
	public enum EditAction
	{
		Move, Remove
	}
}
