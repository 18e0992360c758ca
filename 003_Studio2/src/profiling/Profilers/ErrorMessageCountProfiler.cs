using DorvaTix.Data;
using UnityEngine;

namespace DorvaTix.Profilers
{
    public class ErrorMessageCountProfiler : ApplicationLogMessageCountProfiler
    {
        protected override LogType messageType => LogType.Error;

        public ErrorMessageCountProfiler(ILogMessageReceiver logMessageReceiver) : base(logMessageReceiver)
        {
        }
    }
}
