/*
 * Exercises the authentication client against a local server and user pool store: sign-up and
 * email verification, password and refresh-token sign-in, revocation on sign-out, browser sign-in
 * handed over by request ID, user attributes and password reset. Each step asserts the
 * CognitoResult returned, so a wrong order of checks shows up as a different code. Verification
 * and reset codes are read from UserPoolStore.LastIssuedCode, which holds the code the store
 * issued most recently. Steps that wait on the server poll in bounded loops or use WaitAsync, so a
 * hung call fails the test instead of stalling it.
 */
using System;
using System.Threading.Tasks;
using GarmeDor.models.auth;
using Stubs.Cognito;
using Xunit;

namespace Studio.Tests.GarmeDor
{
    /// <summary>
    /// Tests in the same named xUnit collection never run in parallel with each other.
    /// </summary>
    [Collection("Settings")]
    public class AuthenticationTests : CloudTestBase
    {
        [Fact]
        public async Task Sign_up_needs_the_mailed_code_before_sign_in()
        {
            var auth = NewAuth();
            var email = NewEmail();
            // The short password is refused before any account is created, so the same email can
            // sign up on the next line.
            Assert.Equal(CognitoResult.InvalidPassword, await auth.SignUp(new SignUpParams { email = email, password = "short" }, Ct));
            Assert.Equal(CognitoResult.Success, await auth.SignUp(new SignUpParams { email = email, password = PASSWORD }, Ct));
            Assert.Equal(CognitoResult.UserAlreadyExists, await auth.SignUp(new SignUpParams { email = email, password = PASSWORD }, Ct));
            // Signing in before the email is verified gives UserNotConfirmed.
            Assert.Equal(CognitoResult.UserNotConfirmed, await auth.SignIn(email, PASSWORD, Ct));
            Assert.Equal(CognitoResult.Success, await auth.ResendVerificationCode(email, Ct));
            Assert.Equal(CognitoResult.IncorrectVerificationCode, await auth.VerifyEmail(email, "wrong", Ct));
            // The code from the resend is the last one issued, and it confirms the account.
            Assert.Equal(CognitoResult.Success, await auth.VerifyEmail(email, UserPoolStore.LastIssuedCode, Ct));
            Assert.Equal(CognitoResult.UserAlreadyConfirmed, await auth.ResendVerificationCode(email, Ct));
            Assert.Equal(CognitoResult.UserNotFound, await auth.ResendVerificationCode(NewEmail(), Ct));
            // With the password left out, the result is InvalidInput rather than
            // UserAlreadyExists, so input is checked before existence.
            Assert.Equal(CognitoResult.InvalidInput, await auth.SignUp(new SignUpParams { email = email }, Ct));
        }

        [Fact]
        public async Task Sign_in_with_password_and_refresh_token_then_sign_out_revokes()
        {
            var auth = await SignedIn();
            var session = auth.Session;
            // The session's user ID parses as a GUID.
            Assert.True(Guid.TryParse(session.userId.Value, out _));
            Assert.Equal(CognitoResult.NotAuthorized, await NewAuth().SignIn(session.email, "Wrong0Password", Ct));
            Assert.Equal(CognitoResult.UserNotFound, await NewAuth().SignIn(NewEmail(), PASSWORD, Ct));

            // A refresh-token sign-in replaces the access token but keeps the same refresh token.
            Assert.Equal(CognitoResult.Success, await auth.SignInRefreshToken(session.userId, session.refreshToken, Ct));
            Assert.NotEqual(session.accessToken, auth.Session.accessToken);
            Assert.Equal(session.refreshToken, auth.Session.refreshToken);
            Assert.Equal(CognitoResult.NotAuthorized, await auth.SignInRefreshToken(session.userId, "forged", Ct));
            Assert.Equal(CognitoResult.InvalidInput, await auth.SignInRefreshToken(null, session.refreshToken, Ct));

            // A refresh-token session is a web session: signing out revokes the token at /oauth2/revoke.
            auth.SignOut();
            // Signing out clears the access token locally at once.
            Assert.Null(auth.Session.accessToken);
            var result = CognitoResult.Success;
            // Revocation can land after SignOut returns, so this tries up to 50 times, 50 ms apart
            // (about 2.5 s), and stops at the first result that is not Success.
            for (var i = 0; i < 50 && result == CognitoResult.Success; i++)
            {
                await Task.Delay(50);
                result = await NewAuth().SignInRefreshToken(session.userId, session.refreshToken, Ct);
            }
            Assert.Equal(CognitoResult.NotAuthorized, result);
        }

        [Fact]
        public async Task Browser_sign_in_hands_the_tokens_over_by_request_id()
        {
            var user = (await SignedIn("Bo")).Session;
            // SignInSSO returns a task that completes when the server receives the login for its
            // request ID.
            var sso = NewAuth().SignInSSO();
            using var browser = new System.Net.Http.HttpClient();
            // Up to 50 rounds: once the server has recorded a request ID, the HttpClient acts as
            // the browser and sends the login with it, then waits up to 100 ms for the sign-in to
            // finish.
            for (var i = 0; i < 50 && !sso.IsCompleted; i++)
            {
                if (Server.LastRequestId != null)
                    await browser.GetAsync($"{Server.BaseUrl}/login?request_id={Server.LastRequestId}&email={user.email}&password={PASSWORD}");
                await Task.WhenAny(sso, Task.Delay(100));
            }
            var (result, session) = await sso;
            Assert.Equal(CognitoResult.Success, result);
            Assert.Equal(user.userId, session.userId);
            // The given name set when the user was signed up is carried into the SSO session.
            Assert.Equal("Bo", session.givenName);

            // A browser closed without signing in: the sign-in gives up instead of waiting for ever.
            using var closed = new System.Threading.CancellationTokenSource(TimeSpan.FromSeconds(1));
            // The token cancels after one second; the 10-second WaitAsync throws a
            // TimeoutException if the sign-in ignores cancellation, so the test cannot hang.
            var (unfinished, none) = await NewAuth().SignInSSO(ct: closed.Token).WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(CognitoResult.UnknownError, unfinished);
            Assert.Null(none);
        }

        [Fact]
        public async Task Browser_sign_in_fails_instead_of_waiting_when_the_backend_is_down()
        {
            // The server is disposed before sign-in starts, so the browser flow must fail within
            // the 10-second bound.
            Server.Dispose();
            var (result, session) = await NewAuth().SignInSSO().WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(CognitoResult.UnknownError, result);
            Assert.Null(session);
        }

        [Fact]
        public async Task Analytics_opt_in_and_names_are_user_attributes()
        {
            var auth = await SignedIn("Ada");
            // RefreshUserDetails loads the given name stored as a user attribute.
            Assert.Equal(CognitoResult.Success, await auth.RefreshUserDetails(Ct));
            Assert.Equal("Ada", auth.Session.givenName);
            Assert.Equal(CognitoResult.Success, await auth.CheckUserAttributeOptedInAnalytics(Ct));
            // The consent reads Accepted before any change is made.
            Assert.Equal(ConsentState.Accepted, auth.Session.analyticsConsent);
            // Setting Declined and reading the attribute again shows the new value came from the
            // server.
            Assert.Equal(CognitoResult.Success, await auth.SetUserAttributeOptedInAnalytics(ConsentState.Declined, Ct));
            Assert.Equal(CognitoResult.Success, await auth.CheckUserAttributeOptedInAnalytics(Ct));
            Assert.Equal(ConsentState.Declined, auth.Session.analyticsConsent);
        }

        [Fact]
        public async Task Forgot_password_then_confirm_with_the_code()
        {
            var auth = await SignedIn();
            var email = auth.Session.email;
            Assert.Equal(CognitoResult.UserNotFound, await auth.ForgotPassword(NewEmail(), Ct));
            // A code sent before any reset was requested is refused.
            Assert.Equal(CognitoResult.IncorrectVerificationCode, await auth.ConfirmPassword(email, "123", "Passw0rdTwo", Ct));
            Assert.Equal(CognitoResult.Success, await auth.ForgotPassword(email, Ct));
            // A weak new password is refused even with the right code; the same code then works,
            // so the refusal did not use it up.
            Assert.Equal(CognitoResult.InvalidPassword, await auth.ConfirmPassword(email, UserPoolStore.LastIssuedCode, "weak", Ct));
            Assert.Equal(CognitoResult.Success, await auth.ConfirmPassword(email, UserPoolStore.LastIssuedCode, "Passw0rdTwo", Ct));
            // After the reset, the old password no longer signs in.
            Assert.Equal(CognitoResult.NotAuthorized, await NewAuth().SignIn(email, PASSWORD, Ct));
            Assert.Equal(CognitoResult.Success, await NewAuth().SignIn(email, "Passw0rdTwo", Ct));
        }
    }
}
