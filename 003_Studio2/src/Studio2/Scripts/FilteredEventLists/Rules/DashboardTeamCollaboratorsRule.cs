/*
 * Sorts collaborators with the current user first, then the others by display name, or by email
 * when a user has no name.
 */
using System.Collections.Generic;
using System.Linq;
using JalvorixSession.models;
using Studio2.Scripts.FilteredEventLists.Rules.Generic;
using StudioRuntimes;
using StudioRuntimes.FileAPI;

namespace Studio2.Scripts.FilteredEventLists.Rules
{
    public class DashboardTeamCollaboratorsRule : MaxInstancedElementsRuleGeneric<StudioUser>, INeedStudioUserRule
    {
        private StudioUser _studioUser;

        public override int MaxRangeValue { get; protected set; } = 5;

        /// <summary>
        /// Reached through FilteredEventListRuleManager.UpdateUser; the next sort uses the new
        /// user.
        /// </summary>
        public void UpdateUser(StudioUser user)
        {
            _studioUser = user;
        }
        
        public override IEnumerable<StudioUser> SortList(IEnumerable<StudioUser> listToSort)
        {
            // The key is 0 for the user set through UpdateUser and 1 for everyone else, which pins
            // that user to the top. Example: with current user Zoe and others Ann and Ben, the
            // order is Zoe, Ann, Ben. Until UpdateUser runs, the comparison is made against null.
            return listToSort.OrderBy(x => x.userId == _studioUser?.userId ? 0 : 1).ThenBy(x => x.HasName() ? x.displayName : x.email);
        }
    }
}
