// Stand-in for the AWS Cognito user pool behind sign-in: the users, their attributes, the codes sent by mail
// and the tokens issued, held in this process. The Amazon.* stand-ins beside this file work on it; the AppSync
// stand-in asks it whose a token is. A code that would go by mail is written to the console and kept in LastIssuedCode.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Amazon.CognitoIdentityProvider.Model;

namespace Stubs.Cognito
{
    public static class UserPoolStore
    {
        /// <summary>
        /// ExpiresIn reports this many seconds, but no token is ever dropped from the tables, so
        /// tokens stay valid for the life of the process, unlike Cognito, which rejects access and
        /// id tokens after their expiry and refresh tokens after the pool's refresh-token lifetime.
        /// </summary>
        public const int TOKEN_SECONDS = 3600;

        private sealed class User
        {
            public string Sub, Email, Password, SignUpCode, ResetCode;
            public bool Confirmed;
            public Dictionary<string, string> Attributes = new Dictionary<string, string>();
        }

        private static readonly object s_lock = new object();
        private static readonly List<User> s_users = new List<User>();
        private static readonly Dictionary<string, string> s_accessTokens = new Dictionary<string, string>();
        private static readonly Dictionary<string, string> s_refreshTokens = new Dictionary<string, string>();

        /// <summary>The last confirmation or reset code "mailed" to a user.</summary>
        public static string LastIssuedCode { get; private set; }

        /// <summary>The user id (sub) whose id or access token this is, or null.</summary>
        public static string UserIdForToken(string token)
        {
            lock (s_lock) return token != null && s_accessTokens.TryGetValue(token, out var sub) ? sub : null;
        }

        /// <summary>A user's attribute (email, given_name, ...), or null.</summary>
        public static string Attribute(string sub, string name)
        {
            lock (s_lock) return Find(sub)?.Attributes.GetValueOrDefault(name);
        }

        /// <summary>
        /// Only the refresh token is removed; access and id tokens issued with it stay valid here,
        /// whereas Cognito's RevokeToken also invalidates the access tokens issued with that
        /// refresh token.
        /// </summary>
        public static void RevokeRefreshToken(string token)
        {
            lock (s_lock) s_refreshTokens.Remove(token ?? "");
        }

        internal static string SignUp(string email, string password, IDictionary<string, string> attributes)
        {
            lock (s_lock)
            {
                if (Find(email) != null) throw new UsernameExistsException("An account with the given email already exists.");
                CheckPassword(password);
                var user = new User { Sub = Guid.NewGuid().ToString(), Email = email, Password = password };
                foreach (var a in attributes ?? new Dictionary<string, string>()) user.Attributes[a.Key] = a.Value;
                user.Attributes["email"] = email;
                user.Attributes["sub"] = user.Sub;
                user.SignUpCode = IssueCode(email, "confirmation");
                s_users.Add(user);
                return user.Sub;
            }
        }

        internal static void ConfirmSignUp(string username, string code)
        {
            lock (s_lock)
            {
                var user = Get(username);
                if (user.Confirmed) throw new NotAuthorizedException("User cannot be confirmed. Current status is CONFIRMED");
                if (code != user.SignUpCode) throw new CodeMismatchException("Invalid verification code provided, please try again.");
                user.Confirmed = true;
                user.SignUpCode = null;
            }
        }

        internal static void ResendConfirmationCode(string username)
        {
            lock (s_lock)
            {
                var user = Get(username);
                if (user.Confirmed) throw new InvalidParameterException("User is already confirmed.");
                user.SignUpCode = IssueCode(user.Email, "confirmation");
            }
        }

        internal static void ForgotPassword(string username)
        {
            lock (s_lock)
            {
                var user = Get(username);
                if (!user.Confirmed) throw new InvalidParameterException("Cannot reset password for the user as there is no registered/verified email.");
                user.ResetCode = IssueCode(user.Email, "password reset");
            }
        }

        internal static void ConfirmForgotPassword(string username, string code, string newPassword)
        {
            lock (s_lock)
            {
                var user = Get(username);
                if (user.ResetCode == null || code != user.ResetCode) throw new CodeMismatchException("Invalid verification code provided, please try again.");
                CheckPassword(newPassword);
                user.Password = newPassword;
                user.ResetCode = null;
            }
        }

        /// <summary>Checks the password and issues tokens; returns the user's sub (what SRP calls USER_ID_FOR_SRP).</summary>
        internal static (string sub, AuthenticationResultType result) SignIn(string username, string password)
        {
            lock (s_lock)
            {
                var user = Get(username);
                if (user.Password != password) throw new NotAuthorizedException("Incorrect username or password.");
                if (!user.Confirmed) throw new UserNotConfirmedException("User is not confirmed.");
                var refresh = NewToken();
                s_refreshTokens[refresh] = user.Sub;
                return (user.Sub, Issue(user.Sub, refresh));
            }
        }

        internal static AuthenticationResultType Refresh(string username, string refreshToken)
        {
            lock (s_lock)
            {
                if (refreshToken == null || !s_refreshTokens.TryGetValue(refreshToken, out var sub) || Find(username)?.Sub != sub)
                    throw new NotAuthorizedException("Invalid Refresh Token");
                return Issue(sub, null);
            }
        }

        internal static List<AttributeType> GetAttributes(string accessToken)
        {
            lock (s_lock) return ByToken(accessToken).Attributes.Select(a => new AttributeType { Name = a.Key, Value = a.Value }).ToList();
        }

        internal static void UpdateAttributes(string accessToken, IDictionary<string, string> attributes)
        {
            lock (s_lock)
            {
                var user = ByToken(accessToken);
                foreach (var a in attributes) user.Attributes[a.Key] = a.Value;
            }
        }

        private static User ByToken(string accessToken)
        {
            var sub = UserIdForToken(accessToken) ?? throw new NotAuthorizedException("Invalid Access Token");
            return Find(sub);
        }

        private static User Find(string username) =>
            s_users.FirstOrDefault(u => string.Equals(u.Email, username, StringComparison.OrdinalIgnoreCase) || u.Sub == username);

        private static User Get(string username) => Find(username) ?? throw new UserNotFoundException("Username/client id combination not found.");

        private static void CheckPassword(string password)
        {
            if (password == null || password.Length < 8 || !password.Any(char.IsDigit) || !password.Any(char.IsUpper) || !password.Any(char.IsLower))
                throw new InvalidPasswordException("Password did not conform with policy: at least 8 characters with upper case, lower case and a number.");
        }

        /// <summary>
        /// Codes here never lapse, while Cognito's confirmation and reset codes expire after a set
        /// time.
        /// </summary>
        private static string IssueCode(string email, string what)
        {
            LastIssuedCode = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
            Console.WriteLine($"[Cognito stand-in] {what} code for {email}: {LastIssuedCode}");
            return LastIssuedCode;
        }

        private static AuthenticationResultType Issue(string sub, string refreshToken)
        {
            var result = new AuthenticationResultType { AccessToken = NewToken(), IdToken = NewToken(), RefreshToken = refreshToken, ExpiresIn = TOKEN_SECONDS };
            s_accessTokens[result.AccessToken] = sub;
            s_accessTokens[result.IdToken] = sub;
            return result;
        }

        /// <summary>
        /// Tokens are random base64 strings looked up in the tables, not signed JWTs as Cognito
        /// issues, so no claim can be read out of them.
        /// </summary>
        private static string NewToken() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(32));
    }
}
