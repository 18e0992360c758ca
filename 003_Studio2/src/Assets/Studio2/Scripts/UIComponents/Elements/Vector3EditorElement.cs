/*
 * Bit flags choosing which vector components apply, with named two-axis combinations and ALL.
 */
using System;

namespace Assets.Studio2.Scripts.UIComponents.Elements
{
    [Flags]
    public enum Vector3Values
    {
        NONE = 0,
        X = 1,
        Y = 2,
        Z = 4,
        XY = X | Y,
        XZ = X | Z,
        YZ = Y | Z,
        ALL = X | Y | Z
    }
}
