/*
 * Exposes a CalibrationInstructions item to its list view, giving the text, the number as a string
 * and the flag for showing it.
 */
namespace Assets.Studio2.Scripts.Views.SceneView.UI.Calibration
{
    public class CalibrationInstructionsEntry : DataViewEntryWithProperty<CalibrationInstructions>
    {
        protected override string ViewName => value.InstructionsText;

        public string Label => value.InstructionsText;
        public bool ShowNumber => value.ShowNumber;
        /// <summary>
        /// Converts the 1-based index to text; for example the second instruction shows "2".
        /// </summary>
        public string IndexLabel => value.Index.ToString();
    }
}
