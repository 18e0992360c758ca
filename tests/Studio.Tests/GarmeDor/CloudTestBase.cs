/*
 * Base class for the cloud API tests. It resets the global settings to point at a fresh AppSync
 * stub for each test instance and clears them again on dispose. Its helpers create a unique user,
 * take that user through sign-up, email verification and sign-in, and wrap the session in a
 * TeamApi whose token is read from the session on each call. A timeout helper keeps event-driven
 * tests from hanging.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GarmeDor;
using GarmeDor.models.auth;
using GarmeDor.models.ValueObjects;
using Jalvorix.Configuration;
using Serilog;
using Stubs.AppSync;
using Stubs.Cognito;
using Xunit;

namespace Studio.Tests.GarmeDor
{
    /// <summary>Starts the AppSync stand-in on a free loopback port and points the LocalHost settings at it.</summary>
    public abstract class CloudTestBase : IDisposable
    {
        /// <summary>
        /// Every user created by these helpers shares this password, which is enough because each
        /// one gets a unique email.
        /// </summary>
        protected const string PASSWORD = "Passw0rdOne";
        /// <summary>
        /// A configuration with no sinks, so log calls are discarded.
        /// </summary>
        protected static readonly ILogger Logger = new LoggerConfiguration().CreateLogger();
        protected static readonly CancellationToken Ct = CancellationToken.None;
        protected readonly AppSyncStandIn Server = new AppSyncStandIn();

        protected CloudTestBase()
        {
            // The settings are process-wide static state. Clearing them first keeps one test's
            // stub address from leaking into the next test.
            SettingsManager.Current.Clear();
            SettingsManager.AddJson(Server.SettingsJson);
        }

        public virtual void Dispose()
        {
            Server.Dispose();
            SettingsManager.Current.Clear();
        }

        /// <summary>
        /// The N format gives 32 hex digits without dashes, so each call yields a new address.
        /// </summary>
        protected static string NewEmail() => $"user-{Guid.NewGuid():N}@studio.example";

        protected static Authentication NewAuth() => new Authentication(Logger, AuthEnvironment.LocalHost);

        /// <summary>Signs up, confirms with the mailed code and signs in a new user.</summary>
        protected static async Task<Authentication> SignedIn(string givenName = null)
        {
            var auth = NewAuth();
            var email = NewEmail();
            Assert.Equal(CognitoResult.Success, await auth.SignUp(new SignUpParams { email = email, password = PASSWORD, givenName = givenName }, Ct));
            // The stub's store only exposes the most recently issued code, so verification has to
            // come directly after this sign-up.
            Assert.Equal(CognitoResult.Success, await auth.VerifyEmail(email, UserPoolStore.LastIssuedCode, Ct));
            Assert.Equal(CognitoResult.Success, await auth.SignIn(email, PASSWORD, Ct));
            return auth;
        }

        /// <summary>A TeamApi of a signed-in user, and a fresh team id.</summary>
        protected static async Task<(TeamApi api, Authentication auth, TeamId team)> Team()
        {
            var auth = await SignedIn();
            // AuthToken is a delegate, so every request reads the session's current id token
            // instead of a copy taken here.
            var api = new TeamApi(Logger, AuthEnvironment.LocalHost) { AuthToken = () => auth.Session.idToken };
            // A random team id keeps each test's projects, assets and events apart from every
            // other test's.
            return (api, auth, TeamId.FromString(Guid.NewGuid().ToString()));
        }

        /// <summary>
        /// WaitAsync throws a TimeoutException after five seconds if the source is never completed.
        /// </summary>
        protected static async Task<T> Within<T>(TaskCompletionSource<T> source) => await source.Task.WaitAsync(TimeSpan.FromSeconds(5));
    }
}
