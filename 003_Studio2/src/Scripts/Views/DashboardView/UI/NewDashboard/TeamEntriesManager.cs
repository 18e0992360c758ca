/*
 * Lists the user's teams for selection and turns a pick into a team change request. Awake binds
 * the list to the team API's team collection and refilters whenever the team API reports a team
 * change, keeping the list in step with the selected team. Each entry is given the commercial
 * manager on creation so it can show its plan.
 */
using Entities.Helper;
using GarmeDor.models;
using Studio2.Scripts.DependencyInjection;
using Studio2.Scripts.FilteredEventLists.Rules;
using Studio2.Scripts.Models;
using Studio2.Scripts.Utilities;
using StudioRuntimes.FileAPI.Team;
using StudioRuntimes.Managers;

namespace Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard
{
    public class TeamEntriesManager : SelectListFilteredGenericInstancer<GenericTeamEntry, HideSelectedTeamRule>
    {
        [StudioInject(StudioInjectionKey.ICommercialManager)]
        private readonly ICommercialManager _commercialManager;

        [StudioInject(StudioInjectionKey.TeamAPI)]
        private readonly ITeamAPI _teamAPI;

        protected override void Awake()
        {
            base.Awake();
            SetDataSource(_teamAPI.rootData.teams);
            _teamAPI.onTeamChanged += TeamAPI_onTeamChanged;
        }
        
        protected override void OnDestroy()
        {
            base.OnDestroy();
            _teamAPI.onTeamChanged -= TeamAPI_onTeamChanged;
        }

        protected override void OnEntryToBeCreated(GenericTeamEntry entry)
        {
            base.OnEntryToBeCreated(entry);
            entry.Initialize(_commercialManager);
        }

        protected override void OnEntrySelected(GenericTeamEntry entry)
        {
            // Picking the team that is already selected does nothing; otherwise the change request
            // is started without awaiting its result.
            if (entry.value.team_id == _teamAPI.selectedTeamId)
                return;

            StudioRuntimeUnity.RequestTeamChange(entry.value.team_id).FireAndForgetExecute();
        }

        private void TeamAPI_onTeamChanged(object sender, TeamChangedEventArgs e)
        {
            FilterDataSource();
        }
    }
}
