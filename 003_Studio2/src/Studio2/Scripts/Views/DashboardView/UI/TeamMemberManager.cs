/*
 * Instancer for team member entries, bound to the team's member list. Each entry is given the
 * logged-in user before it is created, so it can tell whether it shows the current user.
 */
using Assets.Studio2.Scripts.Models;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.Models;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Login;

namespace Assets.Studio2.Scripts.Views.DashboardView.UI
{
    public class TeamMemberManager : EntryGenericInstancer<TeamMemberEntry>
    {
        [StudioInject(StudioInjectionKey.ILoginAPI)]
        public ILoginAPI loginManager;

        [StudioInject(StudioInjectionKey.TeamAPI)]
        private ITeamAPI teamAPI;

        protected override void Awake()
        {
            base.Awake();
            // The member list becomes the data source in Awake, after the base setup has run.
            SetDataSource(teamAPI.teamData.teamMembers);
        }

        protected override void OnEntryToBeCreated(TeamMemberEntry entry)
        {
            base.OnEntryToBeCreated(entry);
            entry.Initialize(loginManager.user);
        }
    }
}
