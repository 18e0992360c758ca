// Stands in for UnityEngine.Debug, LogType and UnityException: log lines go to the console and to Application's
// logMessageReceived handlers, as in the Unity player.
using System;

namespace UnityEngine
{
    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message?.ToString(), Environment.StackTrace);
        public static void LogError(object message) => Write(LogType.Error, message?.ToString(), Environment.StackTrace);
        public static void LogWarning(object message) => Write(LogType.Warning, message?.ToString(), Environment.StackTrace);
        public static void LogException(Exception exception)
            => Write(LogType.Exception, $"{exception.GetType().Name}: {exception.Message}", exception.StackTrace ?? "");

        static void Write(LogType type, string message, string stackTrace)
        {
            (type == LogType.Log ? Console.Out : Console.Error).WriteLine(message);
            Application.Logged(message, stackTrace, type);
        }
    }
}
