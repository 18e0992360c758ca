/*
 * Team list entry that exposes the team name and keeps selected and highlighted flags for its
 * view. When chosen, it raises onTeamSelected with the team id, then asks the runtime to switch
 * teams.
 */
using System;
using Assets.Studio2.Scripts.Models;
using GarmeDor.models;
using Studio2.Scripts.Utilities;

namespace Assets.Studio2.Scripts.Views.DashboardView.UI
{
    public class TeamEntry : DataViewEntryWithProperty<RmpTeam>
    {
        public TMPro.TMP_Text label;

        public event EventHandler<string> onTeamSelected;
        /// <summary>
        /// Selecting also highlights, and deselecting clears both flags.
        /// </summary>
        public void SetSelected(bool state)
        {
            IsSelected = state;
            IsHighlighted = state;
            RaiseOnValueChanged();
        }

        public void SetHighlighted(bool state)
        {
            IsHighlighted = state;
            RaiseOnValueChanged();
        }

        /// <summary>
        /// Changes the label directly and does not notify views.
        /// </summary>
        public void SetBold(bool state)
        {
            if (state)
            {
                label.fontStyle = TMPro.FontStyles.Bold;
            }
            else
            {
                label.fontStyle = TMPro.FontStyles.Normal;
            }
        }

        protected override string ViewName => value.name;
        public async void SelectTeam()
        {
            // Listeners are told of the selection before the team change is requested; the change
            // itself cannot be awaited by callers of this async void method.
            onTeamSelected?.Invoke(this, value.team_id.Value);
            await StudioRuntimeUnity.RequestTeamChange(value.team_id);
        }

        public void SetNewSelectedTeamId()
        {
            RaiseOnValueChanged();
        }

        public string Name => value.name;

        public bool IsSelected { get; private set; }

        public bool IsHighlighted { get; private set; }
    }
}
