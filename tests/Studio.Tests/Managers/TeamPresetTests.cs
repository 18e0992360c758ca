/*
 * Builds a studio preset from a backend preset whose preset_data is serialized ExportOptions. It
 * checks that the preset exposes those options and compares equal only to matching options.
 */
using EntitiesExporters.Export;
using GarmeDor.models;
using Newtonsoft.Json;
using StudioRuntimes.Presets;
using Xunit;

namespace Studio.Tests.Managers
{
    public class TeamPresetTests
    {
        [Fact]
        public void A_team_export_preset_applies_as_export_options_and_counts_as_changed_only_for_other_options()
        {
            var options = new ExportOptions { Framerate = 60d, ExportMesh = true };
            // PresetType EXPORT with options JSON as preset_data makes Create yield an
            // IExportOptionsPreset, which is asserted next.
            var preset = StudioPreset.Create(new RmpPreset { name = "FBX 60", PresetType = RmpPresetType.EXPORT, preset_data = JsonConvert.SerializeObject(options) });

            var exportPreset = Assert.IsAssignableFrom<IExportOptionsPreset>(preset);
            Assert.Equal(60d, exportPreset.PresetData.Framerate);
            Assert.True(PresetsHelper.PresetDataEquals(preset, new ExportOptions { Framerate = 60d, ExportMesh = true }));
            // A difference in framerate alone, 30 against 60, is enough to count as changed.
            Assert.False(PresetsHelper.PresetDataEquals(preset, new ExportOptions { Framerate = 30d, ExportMesh = true }));
        }
    }
}
