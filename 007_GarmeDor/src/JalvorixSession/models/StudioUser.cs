using System;
using GarmeDor.models;
using GarmeDor.models.ValueObjects;

namespace JalvorixSession.models
{
    /// <summary>A Studio user (the signed-in one or a team member): identity, role in the selected team and avatar.</summary>
    public class StudioUser
    {
        public event EventHandler onAvatarUpdated;
        public event EventHandler onRoleUpdated;

        public UserId userId { get; }
        public string email { get; }
        public string displayName { get; }
        public RmpUserRole role { get; private set; }
        public byte[] avatarByteArray { get; private set; }

        public bool isAdmin => role == RmpUserRole.Owner || role == RmpUserRole.Admin;
        public bool canCreate => role != RmpUserRole.Viewer;
        public bool canUseTeamBalance => isAdmin;
        /// <summary>Topping up the team balance spends money for the team: owners and admins only.</summary>
        public bool canAddToTeamBalance => isAdmin;

        /// <summary>Whether the user gave a name (the display name falls back to the email otherwise).</summary>
        public bool HasName() => !string.IsNullOrWhiteSpace(displayName) && displayName != email;

        public StudioUser(RmpUser user)
        {
            userId = user.user_id;
            email = user.email;
            displayName = string.Join(" ", new[] { user.given_name, user.family_name }).Trim();
            if (displayName.Length == 0)
                displayName = user.email;
            role = user.UserRole;
        }

        public void SetRole(RmpUserRole newRole)
        {
            if (role == newRole)
                return;
            role = newRole;
            onRoleUpdated?.Invoke(this, EventArgs.Empty);
        }

        public void SetAvatar(byte[] avatar)
        {
            avatarByteArray = avatar;
            onAvatarUpdated?.Invoke(this, EventArgs.Empty);
        }
    }
}
