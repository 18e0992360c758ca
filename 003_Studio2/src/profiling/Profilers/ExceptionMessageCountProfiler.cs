using DorvaTix.Data;
using UnityEngine;

namespace DorvaTix.Profilers
{
    public class ExceptionMessageCountProfiler : ApplicationLogMessageCountProfiler
    {
        protected override LogType messageType => LogType.Exception;

        public ExceptionMessageCountProfiler(ILogMessageReceiver logMessageReceiver) : base(logMessageReceiver)
        {
        }
    }
}
