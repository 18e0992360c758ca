/*
 * Calibration states, with NONE as the zero default.
 */
namespace Assets.Studio2.Scripts.Views.SceneView.UI.Calibration
{
    public enum CalibrationState
    {
        NONE,
        START,
        VALIDATE,
        COUNTDOWN,
        CALIBRATE,
        END
    }
}
