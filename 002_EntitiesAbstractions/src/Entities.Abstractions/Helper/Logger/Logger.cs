using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace Entities.Abstractions.Helper {
	/// <summary>A logger per class. Its loggers forward to whatever <see cref="Log.Logger"/> is when they log,
	/// so a class may ask for one before Serilog is set up.</summary>
	public static class Logger {
		private static readonly Serilog.ILogger s_forwarder = new LoggerConfiguration().MinimumLevel.Verbose()
			.WriteTo.Sink(new ForwardingSink()).CreateLogger();

		public static Serilog.ILogger GetLogger<T>() => s_forwarder.ForContext<T>();

		public static Serilog.ILogger GetLogger() => s_forwarder;

		private class ForwardingSink : ILogEventSink {
			public void Emit(LogEvent logEvent) => Log.Logger.Write(logEvent);
		}
	}
}
