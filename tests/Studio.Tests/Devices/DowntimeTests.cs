/*
 * Checks the downtime banner against one incident on the server: a critical incident shows a
 * closable banner and blocks access, while a minor one shows the banner without blocking.
 * BannerDuring signs in, initializes the incident manager and wires the banner to the runtime's
 * services by reflection.
 */
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Studio.Tests.Runtime;
using Studio2.Scripts.Views.SceneView.UI.DowntimeHandlingUI;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Devices
{
    /// <summary>
    /// Tests in the same xUnit collection run one at a time, never in parallel with each other.
    /// </summary>
    [Collection("Settings")]
    public class DowntimeTests : RuntimeTestBase
    {
        private async Task<DowntimeHandlingUiManager> BannerDuring(string severity)
        {
            // The incident is added before sign-in so that Initialize reads it. Only the severity
            // changes between tests.
            Server.Incidents.Add(new JObject { ["id"] = "i1", ["title"] = "Outage", ["message"] = "Cloud down", ["severity"] = severity, ["state"] = "investigating" });
            var (runtime, _) = await SignedInRuntime();
            await runtime.incidentManager.Initialize();
            var go = new GameObject("downtime");
            // The object stays inactive while private fields are set, so the component's Awake and
            // OnEnable only run on activation, with its references already in place.
            go.SetActive(false);
            var banner = go.AddComponent<DowntimeHandlingUiManager>();
            foreach (var (field, value) in new (string, object)[] { ("_loginAPI", runtime.loginAPI), ("_incidentManager", runtime.incidentManager), ("_dashboardAPI", runtime.dashboardAPI) })
                typeof(DowntimeHandlingUiManager).GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(banner, value);
            go.SetActive(true);
            return banner;
        }

        [Fact]
        public async Task A_critical_incident_shows_a_banner_the_user_can_close_and_blocks_access()
        {
            var banner = await BannerDuring("critical");
            Assert.True(banner.ShowBanner);
            Assert.Equal("Cloud down", banner.StatusMessage);
            Assert.True(banner.BlockAccess);

            // Closing hides the banner but leaves access blocked.
            banner.CloseAnnouncement();
            Assert.False(banner.ShowBanner);
            Assert.True(banner.BlockAccess);
        }

        [Fact]
        public async Task A_minor_incident_shows_its_banner_without_blocking()
        {
            var banner = await BannerDuring("minor");
            Assert.True(banner.ShowBanner);
            Assert.False(banner.BlockAccess);
        }
    }
}
