using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels;
using Studio.Scripts.SimpleDlls;
using Studio2.Scripts.Controllers.XR;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.DependencyInjection.TransientHierarchyInjection;
using Studio2.Scripts.Managers;
using Studio2.Scripts.Utils;
using Studio2.Scripts.Utils.XR;
using UnityEngine;

namespace Studio.Scripts.Jalvorix.UI
{
	public interface IUIScaler
	{
		float GetScaleFactor();
	}
}
