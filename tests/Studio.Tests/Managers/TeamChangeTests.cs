using System;
using System.Collections.Generic;
using System.Reflection;
using GarmeDor.models.ValueObjects;
using Newtonsoft.Json.Linq;
using Stubs.AppSync;
using UnityEngine;
using UnityEngine.CrashReportHandler;
using Xunit;

namespace Studio.Tests.Managers
{
    /// <summary>What the started Studio does with the old team's images and the shown team when the user picks another team.</summary>
    [Collection("Unity")]
    public class TeamChangeTests : IDisposable
    {
        readonly BootedStudioTests booted = new BootedStudioTests();
        readonly GameObject ui = new GameObject("ui");

        /// <summary>
        /// The UI object is destroyed before the booted Studio is disposed.
        /// </summary>
        public void Dispose() { UnityEngine.Object.DestroyImmediate(ui); booted.Dispose(); }

        [Fact]
        public void Picking_another_team_drops_the_old_teams_thumbnails_and_member_avatars_and_shows_the_new_team()
        {
            booted.SignIn(ui);
            var team = StudioRuntimeUnity.selectedTeamId;
            StudioRuntimeUnity.teamAPI.teamData.teamMembers[0].SetAvatar(new Texture2D(8, 8).EncodeToJPG(100)); // a member's avatar arrives
            // The test waits up to 5 s for the avatar to land in the cache, so the later Empty
            // assertion proves it was dropped.
            Assert.True(booted.boot.RunUntil(() => StudioUIManager.cache.TeamMemberAvatars.Count == 1, TimeSpan.FromSeconds(5)));
            var project = booted.Run(StudioRuntimeUnity.dashboardAPI.CreateProject(team, "P"));
            var scene = booted.Run(StudioRuntimeUnity.dashboardAPI.CreateScene(team, project.project_id, "Walk"));
            var thumbnail = new Texture2D(8, 8); // the scene's thumbnail, as a scene makes it
            // ContinueWith(_ => true) gives Run a result-bearing task, and it completes whether or
            // not the original task faulted.
            booted.Run(StudioUIManager.SetUpdatedSceneThumbnail(scene.scene_id, project.project_id, team, thumbnail).ContinueWith(_ => true));
            var teams = ((Dictionary<string, Dictionary<string, JObject>>)typeof(AppSyncStandIn).GetField("_tables", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(booted.boot.Backend))["teams"];
            teams["studio-b"] = JObject.FromObject(new
            {
                type = "STUDIO", name = "Studio B", team_id = "studio-b", rmp_owners = new string[0], rmp_billing_admins = new string[0], rmp_members = new string[0],
                rmp_creators = new[] { StudioRuntimeUnity.activeUser.userId.Value }, rmp_viewers = new string[0], deleted = false, created_at = DateTime.UtcNow,
            }); // the user was invited to a second team
            // LoadTeams is reached through the concrete TeamAPI type; it makes studio-b known
            // before the change is requested.
            booted.Run(((StudioRuntimes.FileAPI.Team.TeamAPI)StudioRuntimeUnity.teamAPI).LoadTeams().ContinueWith(_ => true));

            booted.Run(StudioRuntimeUnity.RequestTeamChange(TeamId.FromString("studio-b")).ContinueWith(_ => true)); // as the team menu does

            booted.Settle();
            Assert.Equal("Studio B", StudioUIManager.config.selectedTeam.Value.name);
            Assert.Equal("studio-b", CrashReportHandler.GetUserMetadata("teamId"));
            Assert.Empty(StudioUIManager.cache.DashboardSceneThumbnails);
            Assert.Empty(StudioUIManager.cache.TeamMemberAvatars);
            // Unity's overloaded == reports a destroyed object as null.
            Assert.True(thumbnail == null); // destroyed
        }
    }
}
