/*
 * Binds a loading entry to a StudioRuntimeTask, exposing its title and current progress, and
 * re-raises value changed whenever the task reports progress so the view redraws.
 */
using Studio2.Scripts.Models;
using StudioRuntimes;

namespace Studio2.Scripts.Views.LoadingScreenView
{
	public class LoadingModalScreenEntry : DataViewEntryWithProperty<StudioRuntimeTask>
	{
		protected override string ViewName => value.Title;
		protected override void OnEntryStart()
		{
			base.OnEntryStart();
			value.onProgressChanged += Value_onProgressChanged;
		}

		/// <summary>
		/// value may already be null at this point, so the unsubscribe is guarded.
		/// </summary>
		public override void OnEntryDestroyed()
		{
			base.OnEntryDestroyed();
			if (value != null)
				value.onProgressChanged -= Value_onProgressChanged;
		}

		private void Value_onProgressChanged(object sender, float progress)
		{
			RaiseOnValueChanged();
		}

		public string Title => value.Title;
		public float Progress => value.CurrentProgress;
	}
}
