using UnityEngine;
using System;
using IDisposable = System.IDisposable;
using Utils.Singleton;

namespace DorvaTix.Profilers
{
    public interface ILogMessageReceiver
    {
        IDisposable RegisterMessageReceiver(Action<string, string, LogType> action);
    }
}
