/*
 * An interface that registers a callback taking two strings and a Unity LogType, returning an
 * IDisposable.
 */
using UnityEngine;
using System;
using IDisposable = System.IDisposable;

namespace DorvaTix.Profilers
{
    public interface ILogMessageReceiver
    {
        IDisposable RegisterMessageReceiver(Action<string, string, LogType> action);
    }
}
