/*
 * Reads the build version and an environment JSON from StreamingAssets on first access and caches
 * them in static fields. It combines them into a display string of the form environment-version
 * with an optional short hash. Version and Environment are kept once read. The cached
 * EnvironmentVersion is cleared whenever SetInDebugMode changes the debug flag.
 */
namespace Assets.Studio2.Scripts.UI
{
    using Entities.Abstractions.Helper.IO;
    using Newtonsoft.Json;
    using System.Collections.Generic;
    using System.IO;
    using UnityEngine;

    public static class BuildVersionFileReader
    {
        private const string VERSION_FILE_NAME = "studio_version.txt";
        private const string ENVIRONMENT_FILE_NAME = "studio_environment.json";

        /// <summary>
        /// Stands for a build whose version file is blank. IsLocalBuild compares against it by
        /// value.
        /// </summary>
        public static readonly System.Version LocalBuildVersion = new System.Version(0, 0, 0, 0);
        private static System.Version s_version;
        private static Dictionary<string, string> s_environment;
        private static string s_environmentVersion;

        private static bool s_inDebugMode = false;

        public static bool IsLocalBuild => Version == LocalBuildVersion;

        public static void SetInDebugMode(bool debugMode)
        {
            if (debugMode == s_inDebugMode)
            { 
                return;
            }

            s_inDebugMode = debugMode;
            // Dropping the cached string makes the next EnvironmentVersion read rebuild it, with
            // or without the debug suffix.
            s_environmentVersion = null;
        }

        public static System.Version Version
        { 
            get
            {
                if (s_version is null)
                {
                    // This file is created by build pipeline CD step (build script)
                    string versionNumberText = IOHelper.ReadAllText(Path.Combine(Application.streamingAssetsPath, VERSION_FILE_NAME));
                    // Blank text maps to 0.0.0.0. Otherwise the text must parse as a
                    // System.Version, or the constructor throws.
                    s_version = string.IsNullOrWhiteSpace(versionNumberText) ? LocalBuildVersion : new System.Version(versionNumberText);
                }

                return s_version;
            }
        }

        public static Dictionary<string, string> Environment
        {
            get
            {
                if (s_environment is null)
                {
                    string environmentText = IOHelper.ReadAllText(Path.Combine(Application.streamingAssetsPath, ENVIRONMENT_FILE_NAME));
                    // A blank file yields a one-entry dictionary with neither a branch nor a
                    // commit_hash key, so EnvironmentVersion falls back to the lowercased
                    // environment enum.
                    s_environment = string.IsNullOrWhiteSpace(environmentText) ? new Dictionary<string, string>() { { "", "" } } : JsonConvert.DeserializeObject<Dictionary<string, string>>(environmentText);
                }

                return s_environment;
            }
        }

        public static string EnvironmentVersion
        {
            get
            {
                if (s_environmentVersion is null)
                {
                    Environment.TryGetValue("branch", out string branch);
                    Environment.TryGetValue("commit_hash", out string commitHash);
                    // Keeps the first seven characters of the hash, which must be at least that
                    // long or the range expression throws.
                    string commitHashText = !string.IsNullOrEmpty(commitHash) ? $" ({commitHash[..7]})" : "";
                    string environment = branch ?? Studio2Environment.Environment.ToString().ToLower();

                    s_environmentVersion = $"{environment}-{Version}{commitHashText}";
                    if (s_inDebugMode)
                    {
                        s_environmentVersion += " (DEBUG)";
                    }
                }
                return s_environmentVersion;
            }
        }
    }
}
