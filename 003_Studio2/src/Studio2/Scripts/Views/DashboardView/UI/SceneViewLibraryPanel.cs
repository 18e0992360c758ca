/*
 * Library side panel that shows the current team's name and keeps an expand toggle. The name is
 * filled only from team-change events received after Awake, so SelectedTeamName stays null, and
 * HasSelectedTeam false, until the first change.
 */
using Assets.Studio2.Scripts.Models;
using Studio2.Scripts.Utilities;

using Studio2.Scripts.DependencyInjection;
using StudioRuntimes.FileAPI.Team;

namespace Assets.Studio2.Scripts.Views.DashboardView.UI
{
    public class SceneViewLibraryPanel : SerializedPropertyBase
    {
        [StudioInject(StudioInjectionKey.TeamAPI)]
        private ITeamAPI teamAPI;

        protected override void Awake()
        {
            base.Awake();
            teamAPI.onTeamChanged += Studio_onTeamChanged;        }

        private void OnDestroy()
        {
            teamAPI.onTeamChanged -= Studio_onTeamChanged;
        }

        /// <summary>
        /// Keeps only the new team's name, then notifies views.
        /// </summary>
        private void Studio_onTeamChanged(object sender, TeamChangedEventArgs args)
        {
            SelectedTeamName = args.Team.name;
            RaiseOnValueChanged();
        }
        public string SelectedTeamName { get; private set; }

        public bool HasSelectedTeam => !string.IsNullOrEmpty(SelectedTeamName);


        public bool IsExpanded { get; private set; }

        /// <summary>
        /// Flips the expanded state and notifies views each time.
        /// </summary>
        public void ToggleExpanded()
        {
            IsExpanded = !IsExpanded;
            RaiseOnValueChanged();
        }
    }
}
