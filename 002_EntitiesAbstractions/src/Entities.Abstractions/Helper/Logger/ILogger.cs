/*
 * Logging contract with info, warning and error levels. The string overloads accept an optional
 * exception, and LogException takes one directly.
 */
using System;

namespace Entities.Abstractions.Helper {
    public interface ILogger {
        void Log(object message);
        void Log(string message, Exception exception = null);

        void LogWarning(object message);
        void LogWarning(string message, Exception exception = null);

        void LogError(object message);
        void LogException(Exception ex);
    }
}
