/*
 * Bit flags for the X, Y and Z axes; lowercase names alias them.
 */
using System;

namespace EntityTypes.Enums {
    [Flags]
    public enum TransformAxis {
        NONE = 0,
        X = 1,
        x = X,
        Y = 2,
        y = Y,
        Z = 4,
        z = Z,
        ALL = X | Y | Z
    }
}
