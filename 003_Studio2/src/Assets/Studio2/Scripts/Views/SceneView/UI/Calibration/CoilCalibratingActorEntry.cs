/*
 * Shows one calibrating actor as a list entry and reports when its coil calibration state changes.
 * On start and every frame it refreshes the actor's values, compares the actor's state with a
 * cached copy, and raises a value-changed notification only when they differ. The cached state
 * drives the allowed flag, the success or error colors and the callout text.
 */
using System;
using Studio2.Scripts.UI.ColorManagement;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI.Calibration
{
    public class CoilCalibratingActorEntry : DataViewEntryWithProperty<CoilCalibratingActor>
    {
        /// <summary>
        /// This cached copy starts at the enum's default value, so if the first state read equals
        /// that default, no notification is raised on start.
        /// </summary>
        private Entities.Helper.CoilCalibrationState _coilCalibrationState;

        protected override void OnEntryStart()
        {
            base.OnEntryStart();
            // Refreshing before the comparison makes the first check use the values from this
            // call.
            value.UpdateValues();
            UpdateStateIfChanged();
        }

        private void Update()
        {
            // Unity calls this every frame, so the actor is refreshed and compared once per frame.
            value.UpdateValues();
            UpdateStateIfChanged();
        }

        private void UpdateStateIfChanged()
        {
            // Returning early stops listeners from being notified every frame while the state
            // holds steady.
            if (value.CoilCalibrationState == _coilCalibrationState)
            {
                return; // No need to update if nothing changed
            }

            _coilCalibrationState = value.CoilCalibrationState;
            RaiseOnValueChanged();
        }

        protected override string ViewName => value.EntityName;

        public bool IsCalibrationAllowed => _coilCalibrationState == Entities.Helper.CoilCalibrationState.Allowed;

        /// <summary>
        /// Both colors use the same flag, picking the Surface2 or Surface4 shade of the success or
        /// error tag.
        /// </summary>
        public Color CalibrationStateIconBackgroundColor => StudioColorManager.GetColor(IsCalibrationAllowed
            ? StudioColorTags.SuccessSurface2
            : StudioColorTags.ErrorSurface2);

        public Color CalibrationStateIconForegroundColor => StudioColorManager.GetColor(IsCalibrationAllowed
            ? StudioColorTags.SuccessSurface4
            : StudioColorTags.ErrorSurface4);

        public string Label => value.EntityName;

        public string CalibrationErrorCallout
        {
            get
            {
                // Allowed returns null, meaning no callout; any state not listed throws, so each
                // new enum value needs a case here.
                switch (_coilCalibrationState)
                {
                    case Entities.Helper.CoilCalibrationState.Allowed:
                        return null;
                    case Entities.Helper.CoilCalibrationState.NotPaired:
                        return "No Coil Pro connected";
                    case Entities.Helper.CoilCalibrationState.BadSignalQuality:
                        return "Move closer (bad signal quality)";
                    case Entities.Helper.CoilCalibrationState.TooFar:
                        return "Move closer";
                    case Entities.Helper.CoilCalibrationState.TooClose:
                        return "Move away";
                    case Entities.Helper.CoilCalibrationState.LocationSensorSaturation:
                        return "Avoid sensor saturation";
                    case Entities.Helper.CoilCalibrationState.HandsOccluded:
                        return "Move your hands";
                    default:
                        throw new NotImplementedException();
                }
            }
        }
    }
}
