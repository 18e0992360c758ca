/*
 * Immutable record of one calibration instruction line: its text, its 1-based position, and
 * whether the number should be shown.
 */
namespace Assets.Studio2.Scripts.Views.SceneView.UI.Calibration
{
    public class CalibrationInstructions
    {
        public string InstructionsText { get; private set; }
        public int Index { get; private set; }
        public bool ShowNumber { get; private set; }

        public CalibrationInstructions(string instructionsText, int index, bool showNumber)
        {
            InstructionsText = instructionsText;
            Index = index;
            ShowNumber = showNumber;
        }
    }
}
