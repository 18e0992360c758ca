/*
 * Runs each sign-in path (password, browser SSO, stored refresh token) through one completion
 * step. On success, that step writes the refresh token and user id to the registry store, builds
 * the StudioUser, loads the avatar and raises the success event. Failures raise onUserLoginFail.
 * The refresh-token path also raises onLoginFormShown, and clears the stored token when the server
 * rejects it. SignOut undoes all of this and asks for the form. Device listing and avatar upload
 * go through the team API.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Entities.Abstractions.Generics;
using GarmeDor;
using GarmeDor.models;
using GarmeDor.models.auth;
using GarmeDor.models.ValueObjects;
using GarmeDor.schemas;
using JalvorixSession.models;
using Newtonsoft.Json.Linq;
using Serilog;
using StudioRuntimes.Utilities;

namespace StudioRuntimes.Login
{
    /// <summary>Signs the Studio user in and out over GarmeDor's Authentication. The refresh token of the signed-in
    /// user is kept in the key-value store, so the next run signs in without the form.</summary>
    public class LoginController : ILoginAPI, IDisposable
    {
        /// <summary>
        /// Registry keys for the persisted session: Complete writes both, ForgetStoredSession
        /// deletes both, and SignInWithRefreshToken needs both present.
        /// </summary>
        public const string REFRESH_TOKEN_KEY = "RefreshToken";
        public const string USER_ID_KEY = "UserId";

        /// <summary>Raised when there is no valid session and the user has to sign in with the form.</summary>
        public static event EventHandler onLoginFormShown;

        private readonly ILogger _logger;
        private readonly Authentication _authentication;
        private readonly TeamApi _teamApi;
        private readonly RegistryStore _keyValueStore;
        /// <summary>
        /// One client shared by every instance, used only to download the avatar image from the URL
        /// the team API returns.
        /// </summary>
        private static readonly HttpClient s_httpClient = new HttpClient();

        public event EventHandler<StudioUser> onUserLoginSuccess;
        public event EventHandler<string> onUserLoginFail;
        public event EventHandler<StudioUser> onUserLogout;
        public event EventHandler onSessionTokenExpired;
        public event EventHandler onOfflineLicenseExpired;
        public event EventHandler<RmpUserDevices> onSignInTeamIsFull;
        public event EventHandler<RmpUserDevices> onTeamMaxDevicesReached;
        public event EventHandler<RmpRevokeDeviceRequest> onRevokeDeviceRequest;
        public event EventHandler<RmpUserDevices> onDeviceAccessChanges;
        public event EventHandler onUserTokensUpdated;

        public StudioUser user { get; private set; }
        public byte[] userAvatar { get; private set; }
        /// <summary>
        /// Signed in means a successful Complete built a StudioUser and SignOut has not cleared it.
        /// </summary>
        public bool isSignedIn => user != null;
        public DateTime AuthIssuedAt { get; private set; }
        public EventList<RmpUserDevices> userDevicesList { get; } = new EventList<RmpUserDevices>();
        public UserSession userSession => _authentication.Session;

        /// <summary>The team whose devices ListUserDevices lists (the selected one).</summary>
        public Func<TeamId> selectedTeam { get; set; } = () => null;

        public LoginController(ILogger logger, Authentication authentication, TeamApi teamApi, RegistryStore keyValueStore)
        {
            _logger = logger.ForContext<LoginController>();
            _authentication = authentication;
            _teamApi = teamApi;
            _keyValueStore = keyValueStore;
        }

        public async Task<bool> SignIn(string username, string password)
        {
            CognitoResult result = await _authentication.SignIn(username, password, CancellationToken.None);
            return await Complete(result);
        }

        public async Task<bool> SignInWithBrowser()
        {
            (CognitoResult result, UserSession session) = await _authentication.SignInSSO();
            // The SSO session is installed only when the result is success and a session came
            // back; Complete then reads it from the authentication object.
            if (result == CognitoResult.Success && session != null)
                _authentication.SetSession(session);
            return await Complete(result);
        }

        /// <summary>Signs in with the refresh token kept from the last run; without one (or when it was revoked) the
        /// login form is asked for.</summary>
        public async Task<bool> SignInWithRefreshToken()
        {
            string refreshToken = _keyValueStore.GetValue(REFRESH_TOKEN_KEY);
            string userId = _keyValueStore.GetValue(USER_ID_KEY);
            if (string.IsNullOrEmpty(refreshToken) || string.IsNullOrEmpty(userId))
            {
                onLoginFormShown?.Invoke(this, EventArgs.Empty);
                return false;
            }

            CognitoResult result = await _authentication.SignInRefreshToken(UserId.FromString(userId), refreshToken, CancellationToken.None);
            // Only a rejected token or an unknown user discards the stored session; any other
            // failure result keeps it for a later attempt.
            if (result == CognitoResult.NotAuthorized || result == CognitoResult.UserNotFound)
                ForgetStoredSession();
            bool signedIn = await Complete(result);
            if (!signedIn)
                onLoginFormShown?.Invoke(this, EventArgs.Empty);
            return signedIn;
        }

        public void SignOut()
        {
            // Captured before clearing, so the logout event carries the user who was signed in;
            // the event is skipped when nobody was.
            StudioUser previous = user;
            _authentication.SignOut();
            ForgetStoredSession();
            user = null;
            userAvatar = null;
            userDevicesList.Clear();
            if (previous != null)
                onUserLogout?.Invoke(this, previous);
            // Raised even when no one was signed in.
            onLoginFormShown?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Passes the current user, which is null when no one is signed in.
        /// </summary>
        public void RaiseOnUserLogout() => onUserLogout?.Invoke(this, user);

        public void RaiseTeamMaxDevicesReached(RmpUserDevices devices) => onTeamMaxDevicesReached?.Invoke(this, devices);

        public async Task<List<RmpUserDevices>> ListUserDevices()
        {
            // With the default selectedTeam, the team_id sent is null.
            var response = await _teamApi.Query<JObject>(RmpSchema.Queries.ListUserDevices, new { team_id = selectedTeam()?.Value });
            var devices = response?.Data?["listUserDevices"];
            // The payload may be an array, a single object or absent. For example, one object
            // becomes a one-element list, and a missing field becomes an empty list.
            var list = devices == null ? new List<RmpUserDevices>()
                : devices is JArray array ? array.ToObject<List<RmpUserDevices>>() : new List<RmpUserDevices> { devices.ToObject<RmpUserDevices>() };
            // Cleared and then refilled, so the observable list mirrors only the latest response.
            userDevicesList.Clear();
            userDevicesList.AddRange(list);
            return list;
        }

        public async Task SetUserAvatar(byte[] buffer)
        {
            // The upload happens first; if it throws, the local avatar stays as it was.
            await _teamApi.UploadUserAvatar(Convert.ToBase64String(buffer));
            userAvatar = buffer;
            user?.SetAvatar(buffer);
        }

        public Task SetUserRole(RmpUserRole userRole)
        {
            user?.SetRole(userRole);
            return Task.CompletedTask;
        }

        /// <summary>The analytics consent of the signed-in user, as Cognito keeps it.</summary>
        public Task<CognitoResult> SetAnalyticsConsent(ConsentState consent) =>
            _authentication.SetUserAttributeOptedInAnalytics(consent, CancellationToken.None);

        /// <summary>
        /// Shared tail of every sign-in. A non-success result is logged and reported by its enum
        /// name, and false is returned with no state changed.
        /// </summary>
        private async Task<bool> Complete(CognitoResult result)
        {
            if (result != CognitoResult.Success)
            {
                _logger.Information("Sign-in failed: {Result}", result);
                onUserLoginFail?.Invoke(this, result.ToString());
                return false;
            }

            // Refreshed before Session is read, so the stored token and the profile fields come
            // from the current details.
            await _authentication.RefreshUserDetails(CancellationToken.None);
            UserSession session = _authentication.Session;
            _keyValueStore.SetValue(REFRESH_TOKEN_KEY, session.refreshToken);
            _keyValueStore.SetValue(USER_ID_KEY, session.userId?.Value);
            AuthIssuedAt = DateTime.UtcNow;
            user = new StudioUser(new RmpUser
            {
                user_id = session.userId, email = session.email, given_name = session.givenName, family_name = session.familyName,
            });
            // Order matters for listeners: tokens-updated fires once the user exists, and the
            // avatar is loaded before the success event so that its handlers already see it.
            onUserTokensUpdated?.Invoke(this, EventArgs.Empty);
            await LoadAvatar();
            onUserLoginSuccess?.Invoke(this, user);
            return true;
        }

        private async Task LoadAvatar()
        {
            try
            {
                RmpUserAvatar avatar = await _teamApi.GetUserAvatar();
                // With no avatar URL, nothing is downloaded and the avatar stays as it was.
                if (string.IsNullOrEmpty(avatar?.image_url))
                    return;
                userAvatar = await s_httpClient.GetByteArrayAsync(avatar.image_url);
                user.SetAvatar(userAvatar);
            }
            catch (Exception e)
            {
                // Any failure of the lookup or the download is logged and swallowed, so it cannot
                // fail the sign-in.
                _logger.Warning(e, "Could not load the user's avatar");
            }
        }

        private void ForgetStoredSession()
        {
            _keyValueStore.DeleteValue(REFRESH_TOKEN_KEY);
            _keyValueStore.DeleteValue(USER_ID_KEY);
        }

        /// <summary>
        /// Disposal only empties the device list; events and the stored session are left as they
        /// are.
        /// </summary>
        public void Dispose() => userDevicesList.Clear();
    }
}
