/*
 * Counts log messages of the type a subclass picks, from registration with the receiver until
 * disposal. Update does nothing because the count grows as messages arrive.
 */
using System;
using DorvaTix.Profilers;
using UnityEngine;

namespace DorvaTix.Data
{
    /// <summary>Counts the log messages of one type the receiver passes on.</summary>
    public abstract class ApplicationLogMessageCountProfiler : IStudioProfiler<int>
    {
        private readonly IDisposable _registration;
        private int _count;

        protected abstract LogType messageType { get; }

        public int currentValue => _count;

        protected ApplicationLogMessageCountProfiler(ILogMessageReceiver logMessageReceiver)
        {
            _registration = logMessageReceiver.RegisterMessageReceiver(OnMessage);
        }

        private void OnMessage(string condition, string stackTrace, LogType type)
        {
            // The atomic increment keeps counts from being lost if messages arrive on several
            // threads at once.
            if (type == messageType) System.Threading.Interlocked.Increment(ref _count);
        }

        public void Update() { }

        public void Dispose()
        {
            _registration.Dispose();
        }
    }
}
