/*
 * A filter chip for a motion library search parameter; its displayed and reported names are the
 * parameter name, and Toggle raises a request only when that name is non-empty.
 */
using JalvorixSession.models;

namespace Studio2.Scripts.Views.LibraryView
{
	public class LibraryCollectionView : ToggleableElementForDynamicLayoutView<IMotionLibrarySearchParameter>
	{
		public override void Toggle()
		{
			if (!string.IsNullOrEmpty(value.GetFilterParameterName()))
			{
				RaiseOnToggle();
			}
		}

		public override string Name => value.GetFilterParameterName();

		protected override string ViewName => value.GetFilterParameterName();
	}
}
