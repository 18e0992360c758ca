/*
 * Entry for one team member, showing name, role and avatar texture. Initialize stores the
 * logged-in user, used for IsSelf, and loads the avatar. From OnEntryStart to OnEntryDestroyed the
 * entry listens for avatar updates and reloads the texture on the main thread.
 */
using System;
using Assets.Studio2.Scripts.Models;
using JalvorixSession.models;
using UnityEngine;

namespace Assets.Studio2.Scripts.Views.DashboardView.UI
{
    public class TeamMemberEntry : DataViewEntryWithProperty<StudioUser>
    {
        public Texture2D MemberTexture { get; private set; }
        private StudioUser _studioUser;

        public void Initialize(StudioUser studioUser)
        {
            _studioUser = studioUser;
            UpdateAvatar();
        }

        protected override void OnEntryStart()
        {
            base.OnEntryStart();
            value.onAvatarUpdated += StudioUser_onAvatarUpdated;
        }

        public override void OnEntryDestroyed()
        {
            base.OnEntryDestroyed();
            // Guards against an entry that never received a user, so destruction does not fail on
            // a null value.
            if (value != null)
            {
                value.onAvatarUpdated -= StudioUser_onAvatarUpdated;
            }
        }

        private void UpdateAvatar()
        {
            MemberTexture = StudioUIManager.GetTeamMemberAvatar(value.userId);
            RaiseOnValueChanged();
        }

        private void StudioUser_onAvatarUpdated(object sender, EventArgs e)
        {
            AsyncThread.RunOnMainThread(UpdateAvatar);
        }

        protected override string ViewName => MemberName;

        /// <summary>
        /// Uses the email when the user has no name, otherwise the display name.
        /// </summary>
        public string MemberName
        {
            get
            {
                if (!value.HasName())
                {
                    return value.email;
                }

                return value.displayName;
            }
        }

        public string MemberRole => value.role.ToString();

        /// <summary>
        /// Compares with the user given to Initialize; before Initialize, the comparison is against
        /// null.
        /// </summary>
        public bool IsSelf => value.userId == _studioUser?.userId;
    }
}
