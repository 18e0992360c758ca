// Stand-in for AWSSDK.CognitoIdentityProvider (the client, its config, AuthFlowType, the models and the errors
// Auth.cs maps by type name). The client holds its config; the user pool is Stubs.Cognito.UserPoolStore.
using System;
using System.Collections.Generic;

namespace Amazon.CognitoIdentityProvider
{
    public class AmazonCognitoIdentityProviderConfig
    {
        public string ServiceURL { get; set; }
        public RegionEndpoint RegionEndpoint { get; set; }
        public int MaxErrorRetry { get; set; }
        public TimeSpan? Timeout { get; set; }
    }

    public class AmazonCognitoIdentityProviderClient : IDisposable
    {
        /// <summary>
        /// Credentials and config are ignored here; the real client signs requests with them and
        /// sends them to the configured endpoint.
        /// </summary>
        public AmazonCognitoIdentityProviderClient(Amazon.Runtime.AWSCredentials credentials, AmazonCognitoIdentityProviderConfig config)
        {
        }

        public void Dispose()
        {
        }
    }

    public sealed class AuthFlowType
    {
        public static readonly AuthFlowType REFRESH_TOKEN = new AuthFlowType();
        public static readonly AuthFlowType REFRESH_TOKEN_AUTH = new AuthFlowType();
    }
}

namespace Amazon.CognitoIdentityProvider.Model
{
    public class AttributeType
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class GetUserResponse
    {
        public List<AttributeType> UserAttributes { get; set; }
    }

    public class AuthenticationResultType
    {
        public string AccessToken { get; set; }
        public string IdToken { get; set; }
        public string RefreshToken { get; set; }
        public int ExpiresIn { get; set; }
    }

    /// <summary>
    /// Derives straight from Exception here, so none of the exceptions below carry the ErrorCode or
    /// StatusCode that the SDK's AmazonServiceException gives.
    /// </summary>
    public class AmazonCognitoIdentityProviderException : Exception
    {
        public AmazonCognitoIdentityProviderException(string message) : base(message) { }
    }

    public class UsernameExistsException : AmazonCognitoIdentityProviderException { public UsernameExistsException(string m) : base(m) { } }
    public class InvalidPasswordException : AmazonCognitoIdentityProviderException { public InvalidPasswordException(string m) : base(m) { } }
    public class UserNotFoundException : AmazonCognitoIdentityProviderException { public UserNotFoundException(string m) : base(m) { } }
    public class NotAuthorizedException : AmazonCognitoIdentityProviderException { public NotAuthorizedException(string m) : base(m) { } }
    public class UserNotConfirmedException : AmazonCognitoIdentityProviderException { public UserNotConfirmedException(string m) : base(m) { } }
    public class CodeMismatchException : AmazonCognitoIdentityProviderException { public CodeMismatchException(string m) : base(m) { } }
    public class InvalidParameterException : AmazonCognitoIdentityProviderException { public InvalidParameterException(string m) : base(m) { } }
}
