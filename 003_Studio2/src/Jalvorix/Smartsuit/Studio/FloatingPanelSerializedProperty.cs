/*
 * Floating panel that also acts as a serialized property, letting derived panels raise a change
 * event with empty arguments.
 */
using System;

namespace Jalvorix.Smartsuit.Studio
{
	public abstract class FloatingPanelSerializedProperty : FloatingPanel, ISerializedProperty
	{
		public event EventHandler onValueChanged;
		UnityEngine.GameObject ISerializedProperty.gameObject => gameObject;

		protected void RaiseOnValueChanged()
		{
			onValueChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
