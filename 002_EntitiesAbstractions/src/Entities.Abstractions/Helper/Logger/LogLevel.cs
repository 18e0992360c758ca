/*
 * Bit flags for log severities, combinable with bitwise OR.
 */
using System;

namespace Entities.Abstractions.Helper {
    [Flags]
    public enum LogLevel {
        None = 0,
        Info = 1 << 0,
        Warning = 1 << 1,
        Error = 1 << 2,
        Exception = 1 << 3,
        /// <summary>
        /// ~0 &lt;&lt; 4 clears the low four bits, and inverting leaves 15, every level.
        /// </summary>
        All = ~(~0 << 4)
    }
}
