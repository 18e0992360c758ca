/*
 * Selects LogType.Warning as the message type its base class counts through the supplied log
 * message receiver.
 */
using DorvaTix.Data;
using UnityEngine;

namespace DorvaTix.Profilers
{
    public class WarningMessageCountProfiler : ApplicationLogMessageCountProfiler
    {
        protected override LogType messageType => LogType.Warning;

        public WarningMessageCountProfiler(ILogMessageReceiver logMessageReceiver) : base(logMessageReceiver)
        {
        }
    }
}
