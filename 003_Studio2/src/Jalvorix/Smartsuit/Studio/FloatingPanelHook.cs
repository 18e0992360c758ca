/*
 * Keeps the floating panel with a given identity at this component's RectTransform, running after
 * the hook moves in every LateUpdate. The panel is looked up in Start and, if it is not registered
 * yet, again on each Update until found; at that point its drag events are wired to virtual
 * handlers. Subclasses change where the hook sits through UpdateHookPosition and how the panel
 * follows through UpdatePanelPosition.
 */
using Studio.Scripts.Jalvorix.UI;
using Studio.Scripts.Jalvorix.UI.Panels.FloatingPanels.FloatingPanelShared;
using Studio2.Scripts.DependencyInjection;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Jalvorix.Smartsuit.Studio
{
	public class FloatingPanelHook : SerializedMonoBehaviour, IPanelHook
	{
		public FloatingPanelIdentity identity;
		protected RectTransform hookTransform;
		
		protected FloatingPanel panel;
		
		protected UIScaler uIScaler;

		UnityEngine.GameObject IPanelHook.gameObject => base.gameObject;

		protected void Start()
		{
			uIScaler = FindObjectOfType<UIScaler>();
			hookTransform = this.GetRectTransform();
			
			panel = FloatingPanel.Get(identity);
			if (panel)
				RegisterEvents();
			HookStarted();
		}
		
		protected virtual void HookStarted() { }

		// Needed for notification subsystem, to override recently spawned notification panel after hook is known
		public void OverridePanel(IPanel panel)
		{
			// The cast throws if the given panel is not a FloatingPanel.
			this.panel = (FloatingPanel)panel;
			RegisterEvents();
		}

		protected virtual void Update()
		{
			// Panel to control is still set. No need to update 
			if (panel)
				return;

			// Check if panel can be found in singleton FloatingPanel class
			panel = FloatingPanel.Get(identity);
			// Panel can be found
			if (panel)
			{
				RegisterEvents();
			}
		}

		// Tracks panel dragging
		private void RegisterEvents()
		{
			// Unsubscribing first keeps handlers from being attached twice when registration runs
			// again.
			UnregisterEvents();

			panel.onPanelDrag += OnPanelDrag;
			panel.onPanelDragBegin += OnPanelDragBegin;
			panel.onPanelDragEnd += OnPanelDragEnd;
		}
		
		private void UnregisterEvents()
		{
			panel.onPanelDrag -= OnPanelDrag;
			panel.onPanelDragBegin -= OnPanelDragBegin;
			panel.onPanelDragEnd -= OnPanelDragEnd;
		}

		protected virtual void LateUpdate()
		{
			// The hook moves first, so the panel follows this frame's hook position.
			UpdateHookPosition();
			// If panel is known, move it to hook
			if (panel)
			{
				UpdatePanelPosition();
			}
		}

		protected virtual void UpdateHookPosition() { }

		protected virtual void UpdatePanelPosition()
		{
			panel.PanelTransform.position = hookTransform.position;
		}

		protected virtual void OnPanelDrag(object sender, PointerEventData eventData) {}
		protected virtual void OnPanelDragEnd(object sender, PointerEventData eventData) { }
		protected virtual void OnPanelDragBegin(object sender, PointerEventData eventData) { }

		/// <summary>
		/// Clamps a pivot-based coordinate so the panel stays inside the screen, checking the far
		/// edge first. Example: pivot 0.5, length 200, screen 1000: expected 950 gives 900,
		/// expected 50 gives 100.
		/// </summary>
		protected float FitOnScreenAxis(float expected, float pivot, float panelLength, float screenLength)
		{
			if (expected + (1 - pivot) * panelLength >= screenLength)
			{
				return screenLength - (1 - pivot) * panelLength;
			}
			if (expected - pivot * panelLength < 0)
			{
				return pivot * panelLength;
			}
			return expected;
		}

		public bool IsPanelVisible()
		{
			// False while no panel has been found.
			return panel?.IsVisible ?? false;
		}
	}
}
