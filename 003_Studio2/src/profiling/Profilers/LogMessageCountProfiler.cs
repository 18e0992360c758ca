/*
 * Selects LogType.Log as the message type its base class counts through the supplied log message
 * receiver.
 */
using DorvaTix.Data;
using UnityEngine;

namespace DorvaTix.Profilers
{
    public class LogMessageCountProfiler : ApplicationLogMessageCountProfiler
    {
        protected override LogType messageType => LogType.Log;

        public LogMessageCountProfiler(ILogMessageReceiver logMessageReceiver) : base(logMessageReceiver)
        {
        }
    }
}
