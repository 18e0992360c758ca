/*
 * Contract for signing the Studio user in and out, listing the user's devices and keeping profile
 * data. Its events report each sign-in outcome, session and licence expiry, and changes to the
 * team's device limit. Each of the three SignIn methods returns whether the user ended up signed
 * in.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Entities.Abstractions.Generics;
using GarmeDor.models;
using GarmeDor.models.auth;
using JalvorixSession.models;

namespace StudioRuntimes.Login
{
    /// <summary>Sign-in of the Studio user and the user's devices.</summary>
    public interface ILoginAPI
    {
        event EventHandler<StudioUser> onUserLoginSuccess;
        event EventHandler<string> onUserLoginFail;
        event EventHandler<StudioUser> onUserLogout;
        event EventHandler onSessionTokenExpired;
        event EventHandler onOfflineLicenseExpired;
        event EventHandler<RmpUserDevices> onSignInTeamIsFull;
        event EventHandler<RmpUserDevices> onTeamMaxDevicesReached;
        event EventHandler<RmpRevokeDeviceRequest> onRevokeDeviceRequest;
        event EventHandler<RmpUserDevices> onDeviceAccessChanges;
        event EventHandler onUserTokensUpdated;

        StudioUser user { get; }
        byte[] userAvatar { get; }
        bool isSignedIn { get; }
        DateTime AuthIssuedAt { get; }
        /// <summary>
        /// In LoginController, this list is replaced by each ListUserDevices call.
        /// </summary>
        EventList<RmpUserDevices> userDevicesList { get; }
        UserSession userSession { get; }

        /// <summary>
        /// Lets other code raise the logout event without performing a sign-out.
        /// </summary>
        void RaiseOnUserLogout();
        Task<List<RmpUserDevices>> ListUserDevices();
        Task<bool> SignIn(string username, string password);
        Task<bool> SignInWithBrowser();
        Task<bool> SignInWithRefreshToken();
        void SignOut();
        Task SetUserAvatar(byte[] buffer);
        Task SetUserRole(RmpUserRole userRole);
    }
}
