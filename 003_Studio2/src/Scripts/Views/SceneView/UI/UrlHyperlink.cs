using UnityEngine;

namespace Assets.Studio2.Scripts.Views.SceneView.UI
{
    /// <summary>
    /// Opens web pages from the UI in the user's browser.
    /// </summary>
    public static class UrlHyperlink
    {
        /// <summary>An empty address opens nothing.</summary>
        public static void OpenUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return;

            Application.OpenURL(url.Trim());
        }

        /// <summary>The settings page of the selected team on the web dashboard of the current environment.</summary>
        public static void OpenSelectedTeamSettings()
        {
            OpenUrl(StudioRuntimeUnity.GetCurrentTeamSettingsUrl());
        }
    }
}
