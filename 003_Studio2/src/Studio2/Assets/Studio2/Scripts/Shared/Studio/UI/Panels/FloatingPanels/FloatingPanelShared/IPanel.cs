/*
 * Panel contracts: a panel with a visibility flag and setter, a source of a context GameObject,
 * and a hook that takes an IPanel to override.
 */
using UnityEngine;

namespace Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels.FloatingPanelShared
{
	public interface IPanel
	{
		bool IsVisible { get; }
		GameObject gameObject { get; }

		void SetPanelVisibility(bool isVisible);
	}

	public interface IPanelContext
	{
		GameObject PanelContext { get; }
	}

	public interface IPanelHook
	{
		void OverridePanel(IPanel panel);
		GameObject gameObject { get; }
	}
}
