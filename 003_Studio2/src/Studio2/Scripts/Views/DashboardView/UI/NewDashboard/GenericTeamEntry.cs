/*
 * Holds one team as a selectable list entry and exposes its name, plan description and selection
 * state for bindings.
 */
using Entities.Extensions;
using GarmeDor.models;
using Studio2.Scripts.FilteredEventLists.Rules;
using Studio2.Scripts.Models;
using StudioRuntimes.Managers;

namespace Assets.Studio2.Scripts.Views.DashboardView.UI.NewDashboard
{
    public class GenericTeamEntry : SelectedListDataViewEntryWithProperty<RmpTeam>
    {
        public string TeamPlanName { get; private set; }
        public bool IsSelected => isSelected;

        public void Initialize(ICommercialManager commercialManager)
        {
            // Reads value.team_id, so the team must be set before Initialize; the raise updates
            // bindings with the new plan name.
            TeamPlanName = commercialManager.GetTeamStudioPlanType(value.team_id).GetDescription();
            
            RaiseOnValueChanged();
        }

        public override string displayName => value?.name;
    }
}
