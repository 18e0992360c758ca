/*
 * Acts as a login API that always reports a signed-in user, built once in the constructor. Every
 * sign-in variant raises the success event with that same user and reports success without
 * checking any input. SignOut only raises the logout event. The user and the signed-in flag stay
 * as they were, so a later sign-in can run again with no setup. Members that need a backend throw
 * NotSupportedException, and so does Dispose, so callers that dispose this object must expect an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Entities.Abstractions.Generics;
using JalvorixSession.models;
using GarmeDor.models;
using GarmeDor.models.auth;
using GarmeDor.models.ValueObjects;
using StudioRuntimes.Login;

namespace Assets.Studio2.Scripts.Managers.Dummy
{
    public class StudioLoginManagerDummy : ILoginAPI, IDisposable
    {
        public event EventHandler<global::JalvorixSession.models.StudioUser> onUserLoginSuccess;
        public event EventHandler<string> onUserLoginFail;
        public event EventHandler<global::JalvorixSession.models.StudioUser> onUserLogout;
        public event EventHandler onSessionTokenExpired;
        public event EventHandler onOfflineLicenseExpired;

        public event EventHandler<RmpUserDevices> onSignInTeamIsFull;
        public event EventHandler<RmpUserDevices> onTeamMaxDevicesReached;
        public event EventHandler<RmpRevokeDeviceRequest> onRevokeDeviceRequest;
        public event EventHandler<RmpUserDevices> onDeviceAccessChanges;
        public event EventHandler onUserTokensUpdated;

        public void RaiseOnUserLogout()
        {
            throw new NotSupportedException();
        }

        public StudioUser user { get; private set; }
        public byte[] userAvatar { get; private set; }
        public bool isSignedIn => true;
        /// <summary>
        /// Recomputed on every read, so the auth time always looks current and never ages out.
        /// </summary>
        public DateTime AuthIssuedAt => DateTime.UtcNow;

        public EventList<RmpUserDevices> userDevicesList { get; } = new EventList<RmpUserDevices>();

        public UserSession userSession { get; } = new UserSession();

        public StudioLoginManagerDummy()
        {
            var studioUser = new RmpUser()
            {
                email = "demo@jalvorix.com",
                family_name = "jalvorix.com",
                given_name = "demo",
                role = "OWNER",
                user_id = UserId.FromString("standalone_user_id"),
            };

            user = new StudioUser(studioUser);
        }

        public Task<List<RmpUserDevices>> ListUserDevices()
        {
            throw new NotSupportedException();
        }

        public Task<bool> SignIn(string username, string password)
        {
            // Username and password are ignored. Handlers run synchronously before the
            // already-completed true task is returned.
            onUserLoginSuccess?.Invoke(this, user);
            return Task.FromResult(true);
        }

        public Task<bool> SignInWithBrowser()
        {
            onUserLoginSuccess?.Invoke(this, user);
            return Task.FromResult(true);
        }

        public Task SignInWithRefreshToken()
        {
            onUserLoginSuccess?.Invoke(this, user);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Raises the event only. The user is not cleared and isSignedIn stays true.
        /// </summary>
        public void SignOut()
        {
            onUserLogout?.Invoke(this, user);
        }

        public void Dispose()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Calls made through an ILoginAPI reference land here and throw. Calls on the concrete
        /// type bind to the public Task-returning SignInWithRefreshToken, which raises success
        /// instead.
        /// </summary>
        Task<bool> ILoginAPI.SignInWithRefreshToken()
        {
            throw new NotSupportedException();
        }

        public Task SetUserAvatar(byte[] buffer)
        {
            // Keeps the caller's array reference, so later changes to that buffer show through
            // userAvatar.
            userAvatar = buffer;
            return Task.CompletedTask;
        }

        public Task SetUserRole(RmpUserRole uerRole)
        {
            throw new NotSupportedException();
        }
    }
}
