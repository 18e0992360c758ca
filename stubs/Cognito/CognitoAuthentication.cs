// Stand-in for Amazon.Extensions.CognitoAuthentication (CognitoUserPool, CognitoUser and their requests and
// responses) as Auth.cs calls them. No SRP maths: the password is checked by Stubs.Cognito.UserPoolStore, and after
// sign-in Username becomes the user's id, as USER_ID_FOR_SRP makes it in the real library.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Amazon.CognitoIdentityProvider;
using Amazon.CognitoIdentityProvider.Model;
using Stubs.Cognito;

namespace Amazon.Extensions.CognitoAuthentication
{
    public class CognitoUserPool
    {
        public CognitoUserPool(string poolID, string clientID, AmazonCognitoIdentityProviderClient provider, string clientSecret = null)
        {
        }

        /// <summary>
        /// validationData is ignored here, while the real pool sends it to Cognito with the sign-up
        /// request.
        /// </summary>
        public Task SignUpAsync(string userID, string password, IDictionary<string, string> userAttributes, IDictionary<string, string> validationData) =>
            Task.Run(() => { UserPoolStore.SignUp(userID, password, userAttributes); });
    }

    public class CognitoUserSession
    {
        public string AccessToken { get; }
        public string RefreshToken { get; }

        /// <summary>
        /// Only the access and refresh tokens are kept; the real session also exposes the id token
        /// and its issue and expiry times.
        /// </summary>
        public CognitoUserSession(string idToken, string accessToken, string refreshToken, DateTime issuedTime, DateTime expirationTime)
        {
            AccessToken = accessToken;
            RefreshToken = refreshToken;
        }
    }

    public class InitiateSrpAuthRequest
    {
        public string Password { get; set; }
    }

    public class InitiateRefreshTokenAuthRequest
    {
        public AuthFlowType AuthFlowType { get; set; }
    }

    public class AuthFlowResponse
    {
        public AuthenticationResultType AuthenticationResult { get; set; }
    }

    public class CognitoUser
    {
        public string Username { get; private set; }
        public string ClientID { get; }
        public CognitoUserSession SessionTokens { get; set; }

        public CognitoUser(string userID, string clientID, CognitoUserPool pool, AmazonCognitoIdentityProviderClient provider, string clientSecret = null)
        {
            Username = userID;
            ClientID = clientID;
        }

        public Task<AuthFlowResponse> StartWithSrpAuthAsync(InitiateSrpAuthRequest request) => Task.Run(() =>
        {
            var (sub, result) = UserPoolStore.SignIn(Username, request.Password);
            Username = sub;
            return Signed(result);
        });

        /// <summary>
        /// The request's AuthFlowType is not read here; the real library sends it to Cognito as the
        /// auth flow.
        /// </summary>
        public Task<AuthFlowResponse> StartWithRefreshTokenAuthAsync(InitiateRefreshTokenAuthRequest request) => Task.Run(() =>
        {
            var result = UserPoolStore.Refresh(Username, SessionTokens?.RefreshToken);
            result.RefreshToken = SessionTokens.RefreshToken;
            return Signed(result);
        });

        public Task ResendConfirmationCodeAsync() => Task.Run(() => UserPoolStore.ResendConfirmationCode(Username));

        public Task ConfirmSignUpAsync(string confirmationCode, bool forcedAliasCreation) =>
            Task.Run(() => UserPoolStore.ConfirmSignUp(Username, confirmationCode));

        public Task ForgotPasswordAsync() => Task.Run(() => UserPoolStore.ForgotPassword(Username));

        public Task ConfirmForgotPasswordAsync(string confirmationCode, string newPassword) =>
            Task.Run(() => UserPoolStore.ConfirmForgotPassword(Username, confirmationCode, newPassword));

        public Task<GetUserResponse> GetUserDetailsAsync() =>
            Task.Run(() => new GetUserResponse { UserAttributes = UserPoolStore.GetAttributes(SessionTokens?.AccessToken) });

        public Task UpdateAttributesAsync(IDictionary<string, string> attributes) =>
            Task.Run(() => UserPoolStore.UpdateAttributes(SessionTokens?.AccessToken, attributes));

        private AuthFlowResponse Signed(AuthenticationResultType result)
        {
            SessionTokens = new CognitoUserSession(result.IdToken, result.AccessToken, result.RefreshToken, DateTime.UtcNow, DateTime.UtcNow.AddSeconds(result.ExpiresIn));
            return new AuthFlowResponse { AuthenticationResult = result };
        }
    }
}
