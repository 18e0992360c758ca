/*
 * Presents a StudioRuntimeTask as a data-view entry that follows the task's progress event from
 * entry start to entry destruction. It re-raises each progress change as a value change and
 * exposes the task's progress and title, with the title doubling as the view name.
 */
using StudioRuntimes;

namespace Studio2.Scripts.Views.ProgressorView.UI
{
    public class ProgressEntry : DataViewEntryWithProperty<StudioRuntimeTask>
    {
        protected override void OnEntryStart()
        {
            base.OnEntryStart();
            
            value.onProgressChanged += Value_onProgressChanged;
        }

        public override void OnEntryDestroyed()
        {
            base.OnEntryDestroyed();
            
            if(value != null)
                value.onProgressChanged -= Value_onProgressChanged;
        }

        private void Value_onProgressChanged(object sender, float progress)
        {
            RaiseOnValueChanged();
        }

        protected override string ViewName => Title;

        public float Progress => value.CurrentProgress;
        public string Title => value.Title;
    }
}
