/*
 * Event data carrying the team that a team change refers to.
 */
using System;
using GarmeDor.models;

namespace StudioRuntimes.FileAPI.Team
{
    public class TeamChangedEventArgs : EventArgs
    {
        public RmpTeam Team { get; }

        public TeamChangedEventArgs(RmpTeam team)
        {
            Team = team;
        }
    }
}
