/*
 * Calibration kinds, where SELECTED_ACTOR equals Pose and ALL_ACTORS equals Position.
 */
using System;

[Serializable]
public enum CalibrationTypes
{
    Pose = 1,
    Position = 2,
    SELECTED_ACTOR = Pose,
    ALL_ACTORS = Position
}
