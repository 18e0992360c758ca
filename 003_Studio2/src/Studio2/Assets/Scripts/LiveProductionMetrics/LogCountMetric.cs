/*
 * Counts log, warning, error and exception messages seen between Initiate and CompleteAndPost, and
 * posts the four totals with the base properties. The container creates one profiler per message
 * kind, all on the same receiver, and disposes them before the totals are read from their current
 * values. Initiate must come first, because CompleteAndPost dereferences the container and then
 * drops it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DorvaTix.Profilers;

namespace Studio2.Scripts.LiveProductionMetrics
{
    public class LogCountMetric : BaseLiveProductionMetric
    {
        private static string EVENT_NAME = "logcount_event";
        private static int EVENT_VERSION = 1;

        private LogCountEventContainer logCountEventContainer;


        public LogCountMetric(Dictionary<string, object> baseProperties) : base(baseProperties) { }

        public void Initiate(ILogMessageReceiver logMessageReceiver)
        {
            logCountEventContainer = new LogCountEventContainer();
            logCountEventContainer.StartListening(logMessageReceiver);
        }

        public Task CompleteAndPost()
        {
            // Each count below is read from its profiler's currentValue after the profilers have
            // been disposed.
            logCountEventContainer.StopListening();

            var props = GetBaseProperties();
            props.Add("error_count", logCountEventContainer.errorCount);
            props.Add("warning_count", logCountEventContainer.warningCount);
            props.Add("log_count", logCountEventContainer.logCount);
            props.Add("exception_count", logCountEventContainer.exceptionCount);

            logCountEventContainer = null;
            return PostEvent(EVENT_NAME, EVENT_VERSION, props);
        }


        private class LogCountEventContainer
        {
            private LogMessageCountProfiler logMessageCountProfiler;
            private WarningMessageCountProfiler warningMessageCountProfiler;
            private ErrorMessageCountProfiler errorMessageCountProfiler;
            private ExceptionMessageCountProfiler exceptionMessageCountProfiler;

            /// <summary>
            /// Read-through properties; they need StartListening to have run, because the profilers
            /// are null before that.
            /// </summary>
            public int logCount => logMessageCountProfiler.currentValue;
            public int warningCount => warningMessageCountProfiler.currentValue;
            public int errorCount => errorMessageCountProfiler.currentValue;
            public int exceptionCount => exceptionMessageCountProfiler.currentValue;


            /// <summary>
            /// Each profiler takes the receiver in its constructor, and StopListening later
            /// disposes all four.
            /// </summary>
            public void StartListening(ILogMessageReceiver logMessageReceiver)
            {
                logMessageCountProfiler = new LogMessageCountProfiler(logMessageReceiver);
                warningMessageCountProfiler = new WarningMessageCountProfiler(logMessageReceiver);
                errorMessageCountProfiler = new ErrorMessageCountProfiler(logMessageReceiver);
                exceptionMessageCountProfiler = new ExceptionMessageCountProfiler(logMessageReceiver);
            }

            public void StopListening()
            {
                logMessageCountProfiler.Dispose();
                warningMessageCountProfiler.Dispose();
                errorMessageCountProfiler.Dispose();
                exceptionMessageCountProfiler.Dispose();
            }
        }
    }
}
