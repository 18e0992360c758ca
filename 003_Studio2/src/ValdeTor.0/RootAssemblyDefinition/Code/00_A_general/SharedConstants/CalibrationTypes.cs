using System;

[Serializable]
public enum CalibrationTypes
{
    Pose = 1,
    Position = 2
}
