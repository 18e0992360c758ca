using System;

namespace StudioRuntimes
{
    /// <summary>Where the runtime sends errors it cannot hand back to a caller.</summary>
    public interface IErrorReporter
    {
        /// <summary>
        /// For failures that have no caller left to throw to.
        /// </summary>
        void ReportError(Exception exception);
    }
}
