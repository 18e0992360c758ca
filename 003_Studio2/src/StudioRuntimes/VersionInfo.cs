/*
 * Holds one release entry and builds it from a JSON object with snake_case keys.
 */
using System;
using Newtonsoft.Json.Linq;

namespace StudioRuntimes
{
    /// <summary>A release as the update server lists it.</summary>
    public class VersionInfo : IVersionInfo
    {
        public Version Version { get; set; }
        public IVersionInfo.VersionUpdateType UpdateType { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ReleaseNotesUrl { get; set; }
        public string ImageUrl { get; set; }
        public string PackageUrl { get; set; }

        /// <summary>
        /// Version.Parse throws when version is missing or malformed, so one bad entry fails the
        /// read. update_type matches case-insensitively, and an unknown or missing value becomes
        /// None. The remaining fields are null when their keys are absent.
        /// </summary>
        public static VersionInfo FromJson(JToken json) => new VersionInfo
        {
            Version = Version.Parse((string)json["version"]),
            UpdateType = Enum.TryParse((string)json["update_type"], true, out IVersionInfo.VersionUpdateType type) ? type : IVersionInfo.VersionUpdateType.None,
            Title = (string)json["title"],
            Description = (string)json["description"],
            ReleaseNotesUrl = (string)json["release_notes_url"],
            ImageUrl = (string)json["image_url"],
            PackageUrl = (string)json["package_url"],
        };
    }
}
