/*
 * Describes one release offered by the update server: its version, how urgently it should be
 * installed, and text and links to show the user.
 */
using System;

namespace StudioRuntimes
{
    /// <summary>A Studio release as the update server describes it.</summary>
    public interface IVersionInfo
    {
        enum VersionUpdateType
        {
            None,
            UpdateRecommended,
            UpdateRequired,
            Forced,
        }

        Version Version { get; }
        VersionUpdateType UpdateType { get; }
        string Title { get; }
        string Description { get; }
        string ReleaseNotesUrl { get; }
        string ImageUrl { get; }
    }
}
