/*
 * Wraps one actor during coil calibration, keeping its name and its latest coil calibration state.
 * UpdateValues refreshes that state; until then it holds the default value.
 */
using Entities.Components;
using Entities.Helper;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.Calibration
{
    public class CoilCalibratingActor
    {
        private const float COIL_CALIBRATION_DISTANCE_THRESHOLD_MODIFIER = 0.9f;

        private readonly NewtonComponent _newtonComponent;

        public CoilCalibrationState CoilCalibrationState { get; private set; }
        public string EntityName { get; }

        public CoilCalibratingActor(NewtonComponent newtonComponent)
        {
            _newtonComponent = newtonComponent;
            // The name is taken once here, so later renames do not change it.
            EntityName = _newtonComponent.entity.name;
        }

        public void UpdateValues()
        {
            // Only the state output is kept; the allowed result and the other output are
            // discarded, and 0.9 is passed as the distance threshold modifier.
            _newtonComponent.IsCoilProCalibrationAllowed(out _, out var calibrationState, COIL_CALIBRATION_DISTANCE_THRESHOLD_MODIFIER);
            CoilCalibrationState = calibrationState;
        }
    }
}
