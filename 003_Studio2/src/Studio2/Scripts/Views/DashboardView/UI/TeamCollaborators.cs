/*
 * Collaborator strip that shows how many team members fall outside the instanced range. It
 * re-notifies views whenever a member is added to or removed from the team list. The hidden count
 * is recomputed on every read.
 */
using Assets.Studio2.Scripts.Models;
using Studio2.Scripts.Utilities;
using JalvorixSession.models;
using StudioRuntimes;
using Studio2.Scripts.FilteredEventLists;
using UnityEngine;
using Studio2.Scripts.Models;
using Studio2.Scripts.DependencyInjection;
using StudioRuntimes.FileAPI.Team;


namespace Assets.Studio2.Scripts.Views.DashboardView.UI
{
    public class TeamCollaborators : SerializedPropertyBase
    {
        [SerializeField]
        private ObjectGenericInstancer filteredInstancer;

        [StudioInject(StudioInjectionKey.TeamAPI)]
        private readonly ITeamAPI _teamAPI;

        protected override void Awake()
        {
            base.Awake();
            _teamAPI.teamData.teamMembers.onItemAdded += TeamMembers_onItemAdded;
            _teamAPI.teamData.teamMembers.onItemRemoved += TeamMembers_onItemRemoved;
        }

        private void OnDestroy()
        {
            _teamAPI.teamData.teamMembers.onItemAdded -= TeamMembers_onItemAdded;
            _teamAPI.teamData.teamMembers.onItemRemoved -= TeamMembers_onItemRemoved;
        }

        private void TeamMembers_onItemRemoved(object sender, StudioUser e)
        {
            RaiseOnValueChanged();
        }

        private void TeamMembers_onItemAdded(object sender, StudioUser e)
        {
            RaiseOnValueChanged();
        }


        /// <summary>
        /// Member count minus the instancer's maximum visible count, read through the filter rule
        /// as IMaxInstancedElementsRule. For example, 7 members with a maximum of 5 gives 2; 3
        /// members gives -2, which OtherCollaboratorsExists treats as none.
        /// </summary>
        private int GetInvisibleCollaboratorCount()
        {
            return _teamAPI.teamData.teamMembers.Count - ((filteredInstancer.FilterRule) as IMaxInstancedElementsRule).MaxRangeValue;
        }

        public bool OtherCollaboratorsExists => GetInvisibleCollaboratorCount() > 0;

        /// <summary>
        /// Worded by SingularPluralCountText from the same count that OtherCollaboratorsExists
        /// checks.
        /// </summary>
        public string OtherCollaboratorsText => GetInvisibleCollaboratorCount().SingularPluralCountText("other");
    }
}
