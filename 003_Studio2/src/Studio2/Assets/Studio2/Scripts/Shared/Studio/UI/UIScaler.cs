/*
 * An interface that returns a single float scale factor from GetScaleFactor.
 */
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Managers;
using UnityEngine;

namespace Studio.Scripts.Jalvorix.UI
{
	public interface IUIScaler
	{
		float GetScaleFactor();
	}
}
