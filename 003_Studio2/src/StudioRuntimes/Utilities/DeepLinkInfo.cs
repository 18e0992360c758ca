/*
 * Parses an open-scene link out of the program's command-line text into four identifiers,
 * returning false rather than throwing on bad input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarmeDor.models.auth;

namespace StudioRuntimes.Utilities
{
    /// <summary>A link that opens a scene, as the web dashboard hands it to the program on its command line:
    /// <c>scheme://open-scene?user_id=..&amp;team_id=..&amp;project_id=..&amp;scene_id=..[&amp;environment=..]</c>.
    /// A link made for another environment than the program's is refused.</summary>
    public class DeepLinkInfo
    {
        public string UserId { get; private set; }
        public string TeamId { get; private set; }
        public string ProjectId { get; private set; }
        public string SceneId { get; private set; }

        public static bool TryParse(AuthEnvironment environment, string arguments, out DeepLinkInfo result)
        {
            result = null;
            // The first space-separated token containing "://" is taken as the link, and
            // surrounding quotes are trimmed so a quoted argument parses too.
            string link = arguments?.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault(a => a.Contains("://"));
            if (link == null || !Uri.TryCreate(link.Trim('"'), UriKind.Absolute, out Uri uri))
                return false;

            var query = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in uri.Query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = pair.Split('=', 2);
                // Keys match case-insensitively, a key without "=" maps to an empty string, and a
                // repeated key keeps its last value. Keys and values are percent-decoded.
                query[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : "";
            }

            // A link without an environment is accepted. One whose environment cannot be parsed,
            // or differs from the program's after a case-insensitive parse, is rejected.
            if (query.TryGetValue("environment", out string linkEnvironment)
                && (!Enum.TryParse(linkEnvironment, true, out AuthEnvironment parsed) || parsed != environment))
                return false;

            var info = new DeepLinkInfo
            {
                UserId = query.GetValueOrDefault("user_id"),
                TeamId = query.GetValueOrDefault("team_id"),
                ProjectId = query.GetValueOrDefault("project_id"),
                SceneId = query.GetValueOrDefault("scene_id"),
            };
            // All four ids are required, so a link with an empty user_id fails even when the other
            // three are set.
            if (new[] { info.UserId, info.TeamId, info.ProjectId, info.SceneId }.Any(string.IsNullOrEmpty))
                return false;
            result = info;
            return true;
        }
    }
}
