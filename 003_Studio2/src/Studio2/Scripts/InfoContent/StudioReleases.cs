/*
 * Serialized asset that picks a release entry and describes each entry. GetReleases compares the
 * running build with the last version opened, read from player prefs. If the build is newer, it
 * returns the newest entry at or above the current version. Otherwise it turns the entry whose
 * Version is "0.0.0" into an entry stamped with the current build version. StudioReleaseInfo holds
 * one entry's text, link and image; FixedStudioReleaseInfo shows its title without the version
 * prefix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Assets.Studio2.Scripts.UI;
using Studio2.Scripts.Utilities;
using StudioRuntimes;
using UnityEngine;

namespace Studio2.Scripts.InfoContent
{
    [CreateAssetMenu(fileName = "New Studio Releases", menuName = "Scriptable Objects/Studio Releases", order = 3)]
    public class StudioReleases : ScriptableObject
    {
        [SerializeField] private List<StudioReleaseInfo> releases = new List<StudioReleaseInfo>();

        public List<StudioReleaseInfo> GetReleases()
        {
            Version currentVersion = BuildVersionFileReader.Version;
            var majorVersion = new Version(currentVersion.Major, currentVersion.Minor, currentVersion.Build);
            var lastVisitedMajorVersion = StudioRuntimeUnity.playerPrefs.StudioVersionChecks.LastMajorVersionOpened;

            // Used only when the build is newer than the last one opened. Example: with current
            // 1.4.2, last opened 1.3.0, and entries 1.4.2 and 1.5.0, the result is 1.5.0.
            // Version.Parse throws if any entry's Version is not a valid version string.
            StudioReleaseInfo releaseInfo = majorVersion > lastVisitedMajorVersion
                ? releases.Where(x => Version.Parse(x.Version) >= majorVersion)
                    .OrderByDescending(x => Version.Parse(x.Version)).Select(x => x).FirstOrDefault()
                : null;

            // Taken when no newer entry was chosen. First throws InvalidOperationException if no
            // "0.0.0" entry exists. The copy takes the full current version, including the
            // revision, and "{Version}" in its title is replaced with that version.
            releaseInfo = releaseInfo ?? releases.Where(x => x.Version == "0.0.0")
                .Select(x => new FixedStudioReleaseInfo(BuildVersionFileReader.Version.ToString(), x.Title, x.Description, x.Image,
                    x.LinkURL, x.Visible))
                .First();

            // Always returns a list with exactly one entry.
            return new List<StudioReleaseInfo> {releaseInfo};
        }

        public StudioReleaseInfo GetBuildInfo(Version version)
        {
            // Matches on the three-part version string. SingleOrDefault returns null when nothing
            // matches and throws if two entries share the same version.
            return releases.SingleOrDefault(r => r.Version == version.ToString(3));
        }
    }

    [Serializable]
    public class StudioReleaseInfo
    {
        public string Version;
        public string Title;
        [TextArea(5,10)]
        public string Description;
        public string LinkURL;
        public Sprite Image;
        public bool Visible = true;

        public StudioReleaseInfo(string version, string title, string description, Sprite image, string link, bool visible = true)
        {
            Version = version;
            Title = title;
            Description = description;
            Image = image;
            LinkURL = link;
            Visible = visible;
        }
        
        /// <summary>
        /// Leaves Image null; LoadImage can set it afterwards.
        /// </summary>
        public StudioReleaseInfo(IVersionInfo versionInfo)
        {
            Version = versionInfo.Version.ToString();
            Title = versionInfo.Title;
            Description = versionInfo.Description;
            LinkURL = versionInfo.ReleaseNotesUrl;
            Visible = true;
            
        }

        /// <summary>
        /// A blank URL leaves Image unchanged, and a malformed URL throws instead of downloading.
        /// The sprite pivot Vector2.zero is the bottom-left corner.
        /// </summary>
        public async Task LoadImage(IVersionInfo versionInfo)
        {
            if (string.IsNullOrWhiteSpace(versionInfo.ImageUrl))
            {
                return;
            }
            
            if(!UiUtilities.IsValidUrl(versionInfo.ImageUrl))
            {
                throw new InvalidOperationException(versionInfo.ImageUrl + " is not a valid URL");
            }

            Texture2D texture = await StudioUIManager.DownloadReleaseInfoImage(versionInfo);
            Image = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), Vector2.zero);

        }
        /// <summary>
        /// Falls back to the release notes help article when LinkURL is blank or not a valid URL.
        /// </summary>
        public string GetLinkUrl()
        {
            if (string.IsNullOrWhiteSpace(LinkURL) || !UiUtilities.IsValidUrl(LinkURL))
            {
                return UiUtilities.GetUrl(HelpArticles.STUDIO_RELEASE_NOTES);
            }
            return LinkURL;
        }

        public virtual string GetEntryTitle()
        {
            // For example, Version "1.4.2" and Title "Fixes" give "1.4.2 - Fixes".
            return $"{Version} - {Title}";
        }
    }

    /// <summary>
    /// Variant whose title is shown alone; the string-based constructor replaces "{Version}" in the
    /// given title with the version.
    /// </summary>
    public class FixedStudioReleaseInfo : StudioReleaseInfo
    {
        public FixedStudioReleaseInfo(string version, string title, string description, Sprite image, string link,
            bool visible = true) : base(version, title.Replace("{Version}", version), description, image,
            link, visible)
        {
        }

        /// <summary>
        /// This constructor does no placeholder replacement.
        /// </summary>
        public FixedStudioReleaseInfo(IVersionInfo versionInfo) : base(versionInfo)
        {
        }

        public override string GetEntryTitle()
        {
            return Title;
        }
    }
}
