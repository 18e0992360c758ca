/*
 * Sends entity log calls to Serilog's static logger: Log goes to Information, warnings to Warning,
 * errors to Error, and exceptions to Fatal. Object overloads turn null into an empty string, and
 * each message is passed as the Serilog template.
 */
using System;
using Entities.Abstractions.Helper;

[Obsolete]
public class UnityEntitiesLogger : ILogger {
    public void Log(object message) {
        Log(message?.ToString() ?? string.Empty, null);
    }

    public void Log(string message, Exception exception = null) {
        Serilog.Log.Information(exception, message);
    }

    public void LogWarning(object message) {
        LogWarning(message?.ToString() ?? string.Empty, null);
    }

    public void LogWarning(string message, Exception exception = null) {
        Serilog.Log.Warning(exception, message);
    }

    public void LogError(object message) {
        Serilog.Log.Error(message?.ToString() ?? string.Empty);
    }

    public void LogException(Exception exception) {
        Serilog.Log.Fatal(exception, exception.Message);
    }
}
