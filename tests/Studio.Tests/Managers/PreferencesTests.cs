/*
 * TempPrefs points StudioRuntimeUnity's static persistentDataPath at a new temp folder and loads
 * the runtime's preferences from there. On Dispose it restores both the path and the previous
 * preferences object, so it must be disposed, as the tests do with using. PreferencesTests checks
 * that changed settings survive a save and reload, that SetMissingDefaultValues keeps them, that a
 * reset writes the defaults, and that an unreadable file yields defaults, reports one error and
 * keeps copies of the logs.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Serilog;
using Studio2.Scripts.Managers;
using Studio2.Scripts.UI.MessageBox;
using Xunit;

namespace Studio.Tests.Managers
{
    /// <summary>The user's preferences file in a fresh data folder, as StudioRuntimeUnity loads it at start; restored afterwards.</summary>
    public sealed class TempPrefs : IDisposable
    {
        /// <summary>
        /// The property is static, so the SetValue calls below pass null as the target.
        /// </summary>
        static readonly PropertyInfo DataPath = typeof(StudioRuntimeUnity).GetProperty(nameof(StudioRuntimeUnity.persistentDataPath));
        /// <summary>
        /// Field initializers run before the constructor body, so these two fields hold the path
        /// and preferences in use before this object replaced them.
        /// </summary>
        readonly string savedPath = StudioRuntimeUnity.persistentDataPath;
        readonly StudioPlayerPrefs savedPrefs = StudioRuntimeUnity.playerPrefs;
        public readonly string Folder = Directory.CreateTempSubdirectory().FullName;

        public TempPrefs()
        {
            DataPath.SetValue(null, Folder);
            // Loaded after the path change, so the preferences come from the temp folder.
            StudioRuntimeUnity.playerPrefs = StudioPlayerPrefs.LoadFromFile(Log.Logger);
        }

        public void Dispose()
        {
            DataPath.SetValue(null, savedPath);
            StudioRuntimeUnity.playerPrefs = savedPrefs;
        }
    }

    [Xunit.Collection("Unity")]
    public class PreferencesTests
    {
        [Fact]
        public void Changed_preferences_are_saved_loaded_back_and_reset_to_their_defaults()
        {
            using var data = new TempPrefs();
            var prefs = StudioRuntimeUnity.playerPrefs;
            prefs.studioSettingsOptions.commandApiPort.Value = 15000;
            prefs.studioSettingsOptions.sonyGolemListenPorts.Add(12400);
            prefs.showOwnScenesOnly.Value = true;
            // The toggle returns the new state, false for a section that starts open, and writes
            // the file that the load below reads.
            Assert.False(prefs.ToggleCollapsibleSection(CollapsibleSections.SYNC_STATUS_PENDING_ITEMS)); // saves, sections start open

            // A separate load from the file, not the in-memory object, is what shows that the
            // changes were saved.
            var loaded = StudioPlayerPrefs.LoadFromFile(Log.Logger);
            Assert.Equal(15000, loaded.studioSettingsOptions.commandApiPort.Value);
            Assert.Equal(new[] { 12400 }, loaded.studioSettingsOptions.sonyGolemListenPorts);
            Assert.True(loaded.showOwnScenesOnly.Value);
            Assert.False(loaded.GetCollapsibleSectionState(CollapsibleSections.SYNC_STATUS_PENDING_ITEMS));

            // Filling missing defaults must not overwrite a port list that has already been set.
            loaded.SetMissingDefaultValues(default, default);
            Assert.Equal(new[] { 12400 }, loaded.studioSettingsOptions.sonyGolemListenPorts);
            // The reset writes the defaults to the file, as the fresh load below shows.
            loaded.studioSettingsOptions.ResetAllSettingsToDefault();
            var reset = StudioPlayerPrefs.LoadFromFile(Log.Logger).studioSettingsOptions;
            Assert.True(reset.AreDefaultSettings());
            Assert.Equal(StudioSettingsOptions.DEFAULT_COMMAND_API_PORT, reset.commandApiPort.Value);
        }

        [Fact]
        public void An_unreadable_preferences_file_gives_the_defaults_and_reports_the_error()
        {
            using var data = new TempPrefs();
            // StudioPlayerPrefs.dat in the data folder is the file LoadFromFile reads; here it
            // holds invalid JSON.
            File.WriteAllText(Path.Combine(data.Folder, "StudioPlayerPrefs.dat"), "{ not json");
            Directory.CreateDirectory(StudioRuntimeUnity.ErrorLogFilePath);
            // One log file is written for each name in StudioLogFiles, so there are logs to keep
            // beside the error.
            foreach (var log in StudioRuntimeUnity.StudioLogFiles) File.WriteAllText(Path.Combine(StudioRuntimeUnity.LogFilePath, log + ".log"), "run");
            // ErrorPopupPanel collects errors in this static list. Taking its count first isolates
            // this load's entry from errors left by other code.
            var errors = (IList)typeof(ErrorPopupPanel).GetField("s_errorsInAwake", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var before = errors.Count;

            var prefs = StudioPlayerPrefs.LoadFromFile(Log.Logger);
            Assert.Equal(StudioSettingsOptions.DEFAULT_SENSOR_HUB_LISTEN_PORT, prefs.studioSettingsOptions.sensorHubListenPort.Value);
            Assert.Equal(before + 1, errors.Count);
            Assert.Equal(2, Directory.GetFiles(StudioRuntimeUnity.ErrorLogFilePath).Length); // the logs kept beside the error
            // The added error is removed so it does not stay in the shared static list after this
            // test.
            errors.RemoveAt(before);
            Assert.NotNull(StudioPlayerPrefs.LoadFromFile(Log.Logger)); // the defaults were written over it
        }
    }
}
