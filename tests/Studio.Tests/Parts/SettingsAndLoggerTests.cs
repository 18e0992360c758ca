/*
 * Covers the shared settings manager and the class logger helper. The settings test writes two
 * JSON files to a temp folder and loads them in order. It then checks that the later file
 * overrides keys, while keys it leaves alone, defaults and whole sections stay readable. The
 * global settings are cleared before and after, because the "Settings" collection shares them. The
 * logger test swaps Serilog's global logger for one that writes into an in-memory sink, and
 * restores it in a finally block.
 */
using System.Collections.Generic;
using System.IO;
using Entities.Abstractions.Helper;
using Jalvorix.Configuration;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Xunit;

namespace Studio.Tests.Parts
{
    /// <summary>
    /// xUnit runs tests of one collection one after another, which these tests need because they
    /// all change process-wide settings.
    /// </summary>
    [Collection("Settings")]
    public class SettingsAndLoggerTests
    {
        [Fact]
        public void Later_settings_files_merge_over_earlier_ones()
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(Path.Combine(dir, "settings.json"),
                "{\"DebugSettings\":{\"Environment\":\"PRODUCTION\",\"Port\":1},\"Serilog\":{\"MinimumLevel\":\"Debug\"}}");
            File.WriteAllText(Path.Combine(dir, "settings.local.json"), "{\"DebugSettings\":{\"Environment\":\"LocalHost\"}}");
            SettingsManager.Current.Clear();

            // Passing false makes a missing file throw, as asserted below; with the default
            // argument the missing.json call passes silently.
            SettingsManager.AddFile(Path.Combine(dir, "settings.json"), false);
            SettingsManager.AddFile(Path.Combine(dir, "settings.local.json"));
            SettingsManager.AddFile(Path.Combine(dir, "missing.json"));

            // Keys resolve with either '.' or ':' as separator. Environment comes from the later
            // local file, while Port exists only in the base file.
            Assert.Equal("LocalHost", SettingsManager.Current.GetValue<string>("DebugSettings.Environment"));
            Assert.Equal(1, SettingsManager.Current.GetValue<int>("DebugSettings:Port"));
            Assert.Equal(5, SettingsManager.Current.GetValue("DebugSettings.Missing", 5));
            Assert.Equal("Debug", SettingsManager.Current.GetConfiguration("Serilog")["Serilog:MinimumLevel"]);
            Assert.Throws<FileNotFoundException>(() => SettingsManager.AddFile(Path.Combine(dir, "missing.json"), false));
            SettingsManager.Current.Clear();
        }

        [Fact]
        public void A_class_logger_taken_before_Serilog_is_set_up_writes_to_it_later()
        {
            // The logger is taken before Log.Logger is replaced. The single event in the sink
            // shows that the helper writes to whatever global logger is set at the time of the
            // call.
            var logger = Entities.Abstractions.Helper.Logger.GetLogger<SettingsAndLoggerTests>();
            var sink = new ListSink();
            var previous = Log.Logger;
            Log.Logger = new LoggerConfiguration().WriteTo.Sink(sink).CreateLogger();
            try
            {
                logger.Information("hello {Name}", "Studio");
            }
            finally
            {
                Log.Logger = previous;
            }

            var logEvent = Assert.Single(sink.Events);
            // Serilog renders string property values in quotes, hence the escaped quotes here and
            // in the SourceContext check, which must hold the test class's full name.
            Assert.Equal("hello \"Studio\"", logEvent.RenderMessage());
            Assert.Equal($"\"{typeof(SettingsAndLoggerTests).FullName}\"", logEvent.Properties["SourceContext"].ToString());
        }

        private class ListSink : ILogEventSink
        {
            public List<LogEvent> Events { get; } = new List<LogEvent>();
            public void Emit(LogEvent logEvent) => Events.Add(logEvent);
        }
    }
}
