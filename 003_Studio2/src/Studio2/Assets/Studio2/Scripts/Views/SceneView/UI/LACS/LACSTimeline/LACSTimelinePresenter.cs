/*
 * Two edit actions, Move and Remove, with Move as the zero default.
 */
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels.FloatingPanelShared;
using Studio2.Scripts.Managers;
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
