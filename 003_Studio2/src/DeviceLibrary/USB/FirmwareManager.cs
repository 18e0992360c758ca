/*
 * Holds the settings for where firmware is published, read from a settings section's Url key.
 */
using Jalvorix.Configuration;

namespace DeviceLibrary.USB
{
    /// <summary>Where the firmware of each device service version is published.</summary>
    public class FirmwareManager
    {
        public class Config
        {
            public string Url { get; set; }

            /// <summary>
            /// With section "Firmware" the key read is "Firmware.Url".
            /// </summary>
            public static Config Get(ISettings settings, string section) => new Config { Url = settings.GetValue<string>(section + ".Url") };
        }

        public Config config { get; }

        public FirmwareManager(Config config)
        {
            this.config = config;
        }
    }
}
