using GarmeDor.models.auth;
using StudioRuntimes.Utilities;
using Xunit;

namespace Studio.Tests.Managers
{
    /// <summary>The scene link the web dashboard starts Studio with: StudioRuntimeUnity reads it from the process's command line once the
    /// dashboard has loaded, so a test gives the parse the command line the handler joins.</summary>
    public class DeepLinkTests
    {
        /// <summary>
        /// The scene id is URL-encoded and must come back as "s 1"; each check appends or removes
        /// one parameter.
        /// </summary>
        const string LINK = "jalvorix://open-scene?user_id=u1&team_id=t1&project_id=p1&scene_id=s%201";

        [Fact]
        public void A_scene_link_on_the_command_line_names_the_scene_to_open_unless_made_for_another_environment_or_incomplete()
        {
            // The link is quoted among other command line arguments, as the handler joins them,
            // and the parse must find it there.
            Assert.True(DeepLinkInfo.TryParse(AuthEnvironment.LocalHost, $"-debug_mode \"{LINK}&environment=localhost\"", out var link));
            Assert.Equal(("u1", "t1", "p1", "s 1"), (link.UserId, link.TeamId, link.ProjectId, link.SceneId));

            // A link made for another environment, or one missing scene_id, is refused and leaves
            // link null.
            Assert.False(DeepLinkInfo.TryParse(AuthEnvironment.LocalHost, LINK + "&environment=PRODUCTION", out link));
            Assert.False(DeepLinkInfo.TryParse(AuthEnvironment.LocalHost, LINK.Replace("&scene_id=s%201", ""), out link));
            Assert.Null(link);
        }
    }
}
