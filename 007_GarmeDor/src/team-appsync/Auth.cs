/*
 * Wraps Amazon Cognito user-pool calls for one app's accounts: sign-up, email verification,
 * password reset, password sign-in over SRP, refresh-token sign-in, a browser-based SSO sign-in
 * through RmpPublicApi, sign-out, and reading or writing the analytics-consent attributes. A
 * public constructor picks a per-environment AwsCognitoConfig, and InitProvider builds the shared
 * Cognito client and user pool from it. Most Cognito calls go through TaskOrTimeout, which races
 * the SDK task against a delay and maps the outcome to a CognitoResult, while each caller's catch
 * block maps thrown SDK exceptions by type name. Successful sign-ins replace the shared _session,
 * which the attribute methods then read for the user id and tokens, so those methods need a prior
 * sign-in.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Amazon;
using Amazon.CognitoIdentityProvider;
using Amazon.CognitoIdentityProvider.Model;
using Amazon.Extensions.CognitoAuthentication;
using Entities.Abstractions.Helper;
using Entities.Helper;
using GarmeDor.models;
using GarmeDor.models.auth;
using GarmeDor.models.inputs;
using GarmeDor.models.ValueObjects;
using Serilog;
using ILogger = Serilog.ILogger;

namespace GarmeDor
{
    /// <summary>
    /// Holds mutable per-instance state: _session, _tokens, _requestId and _hasWebSession are
    /// written by the sign-in and sign-out methods and read by later calls on the same instance.
    /// </summary>
    public class Authentication
    {
        /// <summary>
        /// The object itself is mutable: SignInRefreshToken overwrites its cognitoClientId with the
        /// web client id, and every CognitoUser built from _config after that uses the new id.
        /// </summary>
        private readonly AwsCognitoConfig _config;
        /// <summary>
        /// _userPool and _provider are rebuilt together by InitProvider, both at construction and
        /// after every timeout in TaskOrTimeout, so other code should not keep its own references
        /// to them.
        /// </summary>
        private CognitoUserPool _userPool;
        private AmazonCognitoIdentityProviderClient _provider;

        /// <summary>
        /// Starts as an empty UserSession. Each successful sign-in replaces it, SignOut resets it,
        /// and the attribute-reading methods update it in place.
        /// </summary>
        private UserSession _session;
        public UserSession Session => _session;
        // Used to keep track whether the user is logged-in using WebClient so that we will use the appropriate flow and API end-points to revoke the refresh token.
        private readonly string _webClientId;
        /// <summary>
        /// Only SignOut uses this client, to post the refresh-token revoke. Cookies are disabled on
        /// its handler.
        /// </summary>
        private HttpClient _httpClient;
        /// <summary>
        /// Seconds allowed per Cognito call. It also sets the SDK client timeout to half a second
        /// less, which is 5.5 s for the default of 6.
        /// </summary>
        private int _timeoutSeconds;
        /// <summary>
        /// True only for the Studio consumer. It makes SignUp set the analytics opt-in and EULA
        /// attributes.
        /// </summary>
        private bool _setStudioOptIn;
        /// <summary>
        /// Set to true by SSO sign-in, or by a refresh done through the web client id. SignOut
        /// revokes the refresh token only when this is true.
        /// </summary>
        private bool _hasWebSession = false;
        public AuthEnvironment Environment { get; }
        /// <summary>
        /// Holds the process that opened the sign-in page during SSO.
        /// </summary>
        private Process _loginProcess;
        /// <summary>
        /// Request id from CreateRequestToken. It links the browser sign-in to the token-change
        /// subscription, and SignOut passes it to UnsubscribeToTokenChange, where it may still be
        /// null.
        /// </summary>
        private string _requestId;
        /// <summary>
        /// Receives the tokens copied from the SSO notification before they are turned into a
        /// session.
        /// </summary>
        private RmpRequestTokenInfo _tokens = default;
        /// <summary>
        /// Sign-in page URL. It is set per environment here, then rebuilt with the request id in
        /// SignInSSO.
        /// </summary>
        private string _idUrl;

        /// <summary>
        /// Runs before the public constructor bodies, so Environment and _pubApi are not set yet at
        /// this point. The HttpClient gets a fixed 3-second timeout that does not depend on
        /// timeoutSeconds. For any environmentId other than the four listed below, including
        /// localhost, _idUrl and _webClientId stay null.
        /// </summary>
        private Authentication(AwsCognitoConfig config, int timeoutSeconds = 6)
        {
            _timeoutSeconds = timeoutSeconds;
            _config = config;
            _session = new UserSession();

            _httpClient = new HttpClient(new HttpClientHandler() { 
                UseCookies = false
            });
            _httpClient.Timeout = TimeSpan.FromSeconds(3);

            // Needs _config and _timeoutSeconds assigned first, because the SDK config is built
            // from both.
            InitProvider();

            // Each known environment gets its sign-in URL and a web client id, which Trans
            // produces from an encoded literal.
            if (_config.environmentId == "development")
            {
                _idUrl = JalvorixUrls.GetEnvironmentUrl(AuthEnvironment.Development);
                _webClientId = Trans("µð¸éäçòñé·ìöñ°¹äé´òëîèæ²âð", -128);
            }
            else if (_config.environmentId == "devrelease")
            {
                _idUrl = JalvorixUrls.GetEnvironmentUrl(AuthEnvironment.DevRelease);
                _webClientId = Trans("ǰǲȦǳȤǴȴȯǮȣȥǴȲȮȩȯȬǯǱǮȩǮǲȢǳȩ", -446);
            }
            else if (_config.environmentId == "staging")
            {
                _idUrl = JalvorixUrls.GetEnvironmentUrl(AuthEnvironment.Staging);
                _webClientId = Trans("ęĕŃėōŗĒŌńōŖĔŐŉŒŅōōĕőňĔŎĘŘŉ", -226);
            }
            else if (_config.environmentId == "production")
            {
                _idUrl = JalvorixUrls.GetEnvironmentUrl(AuthEnvironment.Production);
                _webClientId = Trans("ɓəʊɓɕɒɗʃʉʃʏɕʅʉʃʂʔʐʊʏʃɖɖɒɗʄ", -544);
            }
        }

        /// <summary>
        /// Chains to the private constructor with the config chosen by GetConfig. It then records
        /// the environment and creates the public API object that SSO sign-in depends on.
        /// </summary>
        public Authentication
        (
            ILogger logger,
            AuthConsumer appConsumer = AuthConsumer.Studio,
            AuthEnvironment env = AuthEnvironment.Production,
            int timeoutSeconds = 6)
            : this(GetConfig(appConsumer, env), timeoutSeconds)
        {
            Environment = env;
            _setStudioOptIn = appConsumer == AuthConsumer.Studio;
            _pubApi = new RmpPublicApi(logger, Environment);
        }

        /// <summary>
        /// Fixes the consumer to Studio, so sign-ups through an instance built this way always set
        /// the opt-in attributes.
        /// </summary>
        public Authentication(ILogger logger, AuthEnvironment env = AuthEnvironment.Production, int timeoutSeconds = 6)
            : this(logger, AuthConsumer.Studio, env, timeoutSeconds)
        {
        }

        /// <summary>
        /// Replaces the session as a whole. It does not touch _hasWebSession, so SignOut's revoke
        /// decision still follows the last sign-in made on this instance.
        /// </summary>
        public void SetSession(UserSession session)
        {
            _session = session;
        }

        /// <summary>
        /// Returns the live config object, including any client id swap that SignInRefreshToken has
        /// made.
        /// </summary>
        public AwsCognitoConfig getConfig()
        {
            return _config;
        }

        /// <summary>
        /// Maps the environment to endpoints, a pool id and client credentials. The client id and
        /// secret are stored encoded and passed through Trans. LocalHost uses a plain client id, a
        /// locally resolved service URL and no secret. Any other enum value yields null.
        /// </summary>
        private static AwsCognitoConfig GetConfig(AuthConsumer appConsumer, AuthEnvironment env)
        {
            switch (env)
            {
                case AuthEnvironment.Development:
                    return new AwsCognitoConfig()
                    {
                        environmentId = "development",
                        domain = "dev.example",
                        cognitoServiceUrl = "https://auth.dev.example",
                        cognitoUserPoolId = "<dev-user-pool-id>",
                        cognitoClientId = Trans("őŕŎƉŐƑƍŏŌƍŔƉƇƉƇœƃōŔƏŔŒƏſƐŔ", -284),
                        cognitoClientSecret = Trans("ˤ̩˪ˣ̤˨̥̙ˤ̨̦̜̠̔˩̝˩˫̕˧˩̠˨̢̛̩̞̣̩̦ˣ̘ˬ̧̘̔̚ˬ̡̦̕˧ˤˬ̦ˤ̢̢̣̙̔˧", -691)
                    };
                case AuthEnvironment.DevRelease:
                    return new AwsCognitoConfig()
                    {
                        environmentId = "devrelease",
                        domain = "devrelease.example",
                        cognitoServiceUrl = "https://auth.devrelease.example",
                        cognitoUserPoolId = "<devrelease-user-pool-id>",
                        cognitoClientId = Trans("ΆΌεκι΅ελ\u038Bω΄ξ΅μμΊχΈϊε΅΄τ\u038DΊζ", -852),
                        cognitoClientSecret = Trans("²æñµ¹â¸´î¶âçãè¸åèòï¹ôî÷çæ±èæ³ãêµçëìâí³êíñíë¹ºðäâºð÷ó", -129),
                    };
                case AuthEnvironment.Staging:
                    return new AwsCognitoConfig()
                    {
                        environmentId = "staging",
                        domain = "staging.example",
                        cognitoServiceUrl = "https://auth.staging.example",
                        cognitoUserPoolId = "<staging-user-pool-id>",
                        cognitoClientId = Trans("ŌŉĐŐōĎĎŅŉŎņňċňēĐŁļłŃŀĻŅŃ", -218),
                        cognitoClientSecret = Trans("îĥĤíĲõñĠóĦĞİĥõíöĥĨĠóĨĭíıĢħĩĳïĦĨĬıĤòïĞĦĢĢĦĬğõĢĬīõģĬħĨ", -189)
                    };
                case AuthEnvironment.Production:
                    return new AwsCognitoConfig()
                    {
                        environmentId = "production",
                        domain = "prod.example",
                        cognitoServiceUrl = "https://auth.prod.example",
                        cognitoUserPoolId = "<production-user-pool-id>",
                        cognitoClientId = Trans("¯åµÝÝçâñ±ð´¬éïìµµê±°Ý¯ìáïã", -124),
                        cognitoClientSecret = Trans("ɫȵȷɩɲɨɸɴȺȲɥɬȻȳɱɮɴɨɥȷɱɱɮȺɣɰɪɷɸɩɶɷɩɪȴȲɫɶȵɤȲɯȺɱɤɧȺɪȻɭɬ", -514)
                    };
                case AuthEnvironment.LocalHost:
                    return new AwsCognitoConfig()
                    {
                        environmentId = "localhost",
                        domain = "localhost",
                        cognitoServiceUrl = JalvorixUrls.Local("CognitoUrl"),
                        cognitoUserPoolId = "local-user-pool",
                        cognitoClientId = "studio-local",
                        cognitoClientSecret = null
                    };
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns InvalidInput without calling Cognito when the email or password is null or
        /// empty. SDK exceptions come out of TaskOrTimeout's await and are mapped by type name:
        /// UsernameExistsException becomes UserAlreadyExists, InvalidPasswordException becomes
        /// InvalidPassword, and anything else becomes UnknownError. A timeout comes back as a
        /// result, not as an exception.
        /// </summary>
        public async Task<CognitoResult> SignUp(SignUpParams signUpParams, CancellationToken ct)
        {
            if
            (
                string.IsNullOrEmpty(signUpParams.email)
                || string.IsNullOrEmpty(signUpParams.password)
            )
            {
                return CognitoResult.InvalidInput;
            }

            // The email also serves as the username passed to SignUpAsync. The mailing-list flag
            // is always sent, as "true" or "false".
            var userAttributes = new System.Collections.Generic.Dictionary<string, string>
            {
                {"email", signUpParams.email },
                {"custom:mailing_list", signUpParams.optInMailingList ? "true" : "false"}
            };

            if (!string.IsNullOrEmpty(signUpParams.givenName))
            {
                userAttributes["given_name"] = signUpParams.givenName;
            }

            if (!string.IsNullOrEmpty(signUpParams.familyName))
            {
                userAttributes["family_name"] = signUpParams.familyName;
            }

            // Only add signup attributes which are filled in by user
            if (signUpParams.jobArea != JobArea.JobAreaNotSelected)
            {
                // MapJobArea and MapOrganizationSize turn the enum values into the strings that
                // Cognito stores.
                userAttributes["custom:job_area"] = MapJobArea(signUpParams.jobArea);
            }

            if (signUpParams.organizationSize != OrganizationSize.OrgSizeNotSelected)
            {
                userAttributes["custom:organization_size"] = MapOrganizationSize(signUpParams.organizationSize);
            }

            // Studio sign-ups record consent and EULA acceptance when the account is created. They
            // use the same attribute names that the consent methods later read and write.
            if (_setStudioOptIn)
            {
                userAttributes[OPTED_IN_ANALYTICS_USER_VARIABLE_NAME] = "true";
                userAttributes[READ_EULA_V_2_VARIABLE_NAME] = "true";
            }

            try
            {
                return await TaskOrTimeout(
                    _userPool.SignUpAsync(
                        signUpParams.email,
                        signUpParams.password,
                        userAttributes, null),
                    ct);
            }
            catch (Exception e)
            {
                CognitoResult result = CognitoResult.UnknownError;
                string exceptionName = e.GetType().Name;

                if (exceptionName == "UsernameExistsException")
                    result = CognitoResult.UserAlreadyExists;
                else if (exceptionName == "InvalidPasswordException")
                    result = CognitoResult.InvalidPassword;

                return result;
            }
        }

        /// <summary>
        /// Password sign-in using the SRP flow with the app client id and secret. On success a new
        /// session is built from the auth result. Its expiry is now plus ExpiresIn seconds (3600
        /// gives one hour), while the refresh expiry is set locally to 30 days. _hasWebSession is
        /// cleared, so a later SignOut does not call the revoke endpoint.
        /// </summary>
        public async Task<CognitoResult> SignIn(string email, string password, CancellationToken ct)
        {
            CognitoUser user = new CognitoUser(
                email,
                _config.cognitoClientId,
                _userPool,
                _provider,
                _config.cognitoClientSecret);
            try
            {
                InitiateSrpAuthRequest authRequest = new InitiateSrpAuthRequest()
                {
                    Password = password
                };

                // The callback runs only if Cognito answers before the timeout. On timeout or
                // cancellation, _session is left as it was.
                CognitoResult result = await TaskOrTimeout(user.StartWithSrpAuthAsync(authRequest), ct,
                    response =>
                    {
                        _hasWebSession = false;
                        _session = new UserSession()
                        {
                            userId = UserId.FromString(user.Username),
                            email = email,
                            accessToken = response.AuthenticationResult.AccessToken,
                            idToken = response.AuthenticationResult.IdToken,
                            refreshToken = response.AuthenticationResult.RefreshToken,
                            expirationTime = DateTime.UtcNow.AddSeconds(response.AuthenticationResult.ExpiresIn),
                            refreshExpirationTime = DateTime.UtcNow.AddDays(30),
                            analyticsConsent = ConsentState.Unknown
                        };
                    });

                return result;
            }
            catch (Exception e)
            {
                // UserNotFoundException, NotAuthorizedException and UserNotConfirmedException each
                // get their own result. Any other exception, including one thrown by the callback,
                // becomes UnknownError.
                string exceptionName = e.GetType().Name;
                CognitoResult result = CognitoResult.UnknownError;

                if (exceptionName == "UserNotFoundException")
                {
                    result = CognitoResult.UserNotFound;
                }
                else if (exceptionName == "NotAuthorizedException")
                {
                    result = CognitoResult.NotAuthorized;
                }
                else if (exceptionName == "UserNotConfirmedException")
                {
                    result = CognitoResult.UserNotConfirmed;
                }

                return result;
            }
        }
        /// <summary>
        /// Created by the public constructors. It supplies the request token and the token-change
        /// subscription used by SSO.
        /// </summary>
        private readonly RmpPublicApi _pubApi;
        /// <summary>
        /// Upper limit on how long SignInSSO waits for the browser sign-in to deliver tokens.
        /// </summary>
        private const int SSO_TIMEOUT_MINUTES = 10;

        /// <summary>
        /// Browser sign-in. It asks the public API for a request token, opens the sign-in page with
        /// that request id, and waits for a token-change notification for the id. The wait ends
        /// after SSO_TIMEOUT_MINUTES or when ct is cancelled; either way WaitAsync throws, and the
        /// outer catch returns UnknownError because neither exception name is matched. With
        /// testContext, the browser and the subscription are skipped. The session is both returned
        /// and stored in _session.
        /// </summary>
        public async Task<(CognitoResult, UserSession)> SignInSSO(bool testContext = false, CancellationToken ct = default)
        {
            var logger = Logger.GetLogger<Authentication>();
            logger.Information("Entering sign-in SSO method in TeamAppsync/Auth..");
            try
            {
                // Clears the per-call state so that the tokens and request id from a previous
                // attempt are not reused.
                _tokens = new RmpRequestTokenInfo();
                _loginProcess = new Process();
                _requestId = null;
                
                try
                {
                    if (_pubApi != null && !testContext)
                    {
                        var info = await _pubApi.CreateRequestToken("STUDIO2");
                        _requestId = info.request_id;

                        info.family_name = "";
                        info.given_name = "";
                        // The URL is rebuilt from Environment instead of reusing the constructor's
                        // value, then the request id is added as a query parameter.
                        _idUrl = JalvorixUrls.GetEnvironmentUrl(Environment);
                        _idUrl = _idUrl + "?request_id=" + _requestId;
                        // If starting the process throws, control goes to the inner catch below.
                        _loginProcess.StartInfo = new ProcessStartInfo(_idUrl);
                        _loginProcess.Start();
                    }
                    else if (testContext)
                    {                     
                        var info = await _pubApi.CreateRequestToken("STUDIO2");
                        _requestId = info.request_id;
                        var signInInput = new RmpRequestTokenInput();
                        var rNG = new RNGCryptoServiceProvider();
                        byte[] tokenBytes = new byte[30];
                        byte[] idBytes = new byte[30];
                        byte[] refreshBytes = new byte[30];

                        rNG.GetBytes(tokenBytes);
                           
                        _session = new UserSession()
                        {
                            userId = UserId.FromString("00000000-0000-4000-8000-000000000001"),
                            email = "test.user@studio.example",
                            accessToken = Convert.ToBase64String(tokenBytes),
                            idToken = Convert.ToBase64String(idBytes),
                            refreshToken = Convert.ToBase64String(refreshBytes),
                            expirationTime = DateTime.UtcNow.AddSeconds(3600),
                            refreshExpirationTime = DateTime.UtcNow.AddDays(30),
                            analyticsConsent = ConsentState.Unknown
                        };
                        return (CognitoResult.Success, _session);
                    }
                }
                catch (Exception err)
                {
                    // If the request token was obtained before the failure, the method goes on to
                    // wait for tokens under that id. Only a missing request id ends the call here.
                    logger.Information("An error occurred trying to open the login tab:" + err.ToString());
                    if (_requestId == null)
                        return (CognitoResult.UnknownError, null);
                }


                // The subscription callback completes this source. Task.Run makes SetResult, and
                // any continuations it triggers, run on the thread pool instead of inside the
                // callback.
                var subscribeTask = new TaskCompletionSource<RmpRequestTokenInfo>();
                await _pubApi.SubscribeToTokenChange(_requestId, (RmpRequestTokenInfo subscription) =>
                {
                    Task.Run(() =>
                    {
                        subscribeTask.SetResult(subscription);
                    });
                });
                // The browser may be closed without signing in: no token change comes then.
                await subscribeTask.Task.WaitAsync(TimeSpan.FromMinutes(SSO_TIMEOUT_MINUTES), ct);
                // The task has already completed at this point, so the continuation only copies
                // the notified fields into _tokens.
                await subscribeTask.Task.ContinueWith(t =>
                {
                    _tokens.access_token = subscribeTask.Task.Result.access_token;
                    _tokens.id_token = subscribeTask.Task.Result.id_token;
                    _tokens.refresh_token = subscribeTask.Task.Result.refresh_token;
                    _tokens.username = subscribeTask.Task.Result.username;
                    _tokens.email = subscribeTask.Task.Result.email;
                    _tokens.given_name = subscribeTask.Task.Result.given_name;
                    _tokens.family_name = subscribeTask.Task.Result.family_name;
                } );
                // A session is built only when all three tokens arrived. Its expiry is taken as
                // one hour from now rather than read from the tokens, and its refresh expiry as 30
                // days.
                if (_tokens.access_token != null && _tokens.id_token != null && _tokens.refresh_token != null)
                {
                    _hasWebSession = true;

                    _session = new UserSession()
                    {
                        userId = _tokens.username,
                        email = _tokens.email,
                        accessToken = _tokens.access_token,
                        idToken = _tokens.id_token,
                        refreshToken = _tokens.refresh_token,
                        expirationTime = DateTime.UtcNow.AddSeconds(3600),
                        refreshExpirationTime = DateTime.UtcNow.AddDays(30),
                        analyticsConsent = ConsentState.Unknown,
                        familyName = _tokens.family_name,
                        givenName = _tokens.given_name,
                    };
                }

                // This checks _session, which is the new session only if the block above ran.
                // Otherwise it still holds whatever session the instance had before.
                if(_session.accessToken != null && _session.idToken != null)
                {
                    return (CognitoResult.Success, _session);
                }
                return (CognitoResult.InvalidInput, null);
            }
            catch (Exception e)
            {
                // Uses the same name-based mapping as SignIn, logging the exception type first.
                // Timeout and cancellation exceptions from the wait end up as UnknownError.
                string exceptionName = e.GetType().Name;
                
                logger.Information("Sign-in Exception Type: " + exceptionName.ToString());
                CognitoResult result = CognitoResult.UnknownError;

                if (exceptionName == "UserNotFoundException")
                {
                    result = CognitoResult.UserNotFound;
                }
                else if (exceptionName == "NotAuthorizedException")
                {
                    result = CognitoResult.NotAuthorized;
                }
                else if (exceptionName == "UserNotConfirmedException")
                {
                    result = CognitoResult.UserNotConfirmed;
                }

                return (result, null);
            }

        }

        /// <summary>
        /// Exchanges a stored refresh token for new access and id tokens, returning InvalidInput
        /// for a null user id or a blank token. Outside test context it uses the web client id with
        /// no secret and the REFRESH_TOKEN_AUTH flow. In test context it keeps the configured
        /// client and secret and uses REFRESH_TOKEN.
        /// </summary>
        public async Task<CognitoResult> SignInRefreshToken(UserId userId, string refreshToken, CancellationToken ct, bool isTestContext = false)
        {
            if (userId == null || string.IsNullOrWhiteSpace(refreshToken))
            {
                return CognitoResult.InvalidInput;
            }

            CognitoUser user;

            if (!isTestContext)
            {
                // If the user is logged-in through WebClient, then the refreshToken must invalidate through web client config
                // In that case the flow/api must use different endpoint and app client. 
                _config.cognitoClientId = _webClientId;
            }

            if(!isTestContext)
            {
                user = new CognitoUser(
                userId.Value,
                _config.cognitoClientId,
                _userPool,
                _provider);
            } else
            {
                user = new CognitoUser(
                userId.Value,
                _config.cognitoClientId,
                _userPool,
                _provider,
                _config.cognitoClientSecret);
            }
            
            try
            {
                // The SDK flow reads the refresh token from SessionTokens. The id and access
                // tokens are left null, and the issue and expiry times are placeholders: now and
                // one day ahead.
                user.SessionTokens
                    = new CognitoUserSession(null, null, refreshToken, DateTime.UtcNow, DateTime.UtcNow.AddDays(1));

                InitiateRefreshTokenAuthRequest refreshRequest
                    = new InitiateRefreshTokenAuthRequest()
                    {
                        AuthFlowType = isTestContext ? AuthFlowType.REFRESH_TOKEN : AuthFlowType.REFRESH_TOKEN_AUTH
                    };

                CognitoResult result = await TaskOrTimeout(user.StartWithRefreshTokenAuthAsync(refreshRequest), ct,
                response =>
                {
                    // In the non-test path this is true, because the client id was just set to the
                    // web client id. SignOut depends on this flag to revoke the token.
                    _hasWebSession = user.ClientID == _webClientId;
                    // Carries over the team, email, names, consent and refresh expiry from the
                    // previous session and keeps the same refresh token. Only the access token, id
                    // token and access expiry come from the response.
                    _session = new UserSession()
                    {
                        userId = userId,
                        storedTeamId = this._session.storedTeamId,
                        email = _session.email,
                        accessToken = response.AuthenticationResult.AccessToken,
                        idToken = response.AuthenticationResult.IdToken,
                        refreshToken = refreshToken,
                        expirationTime = DateTime.UtcNow.AddSeconds(response.AuthenticationResult.ExpiresIn),
                        refreshExpirationTime = _session.refreshExpirationTime,
                        analyticsConsent = _session.analyticsConsent,
                        givenName = _session.givenName,
                        familyName = _session.familyName
                    };
                });

                return result;
            }
            catch (UserNotFoundException)
            {
                // A missing user is reported as NotAuthorized, the same result as a rejected
                // token.
                return CognitoResult.NotAuthorized;
            }
            catch (NotAuthorizedException)
            {
                return CognitoResult.NotAuthorized;
            }
            catch (Exception internalException)
            {
                // Any other exception with exactly this HResult is reported as Timeout; all others
                // become UnknownError.
                return internalException.HResult == -2146233088 ? CognitoResult.Timeout : CognitoResult.UnknownError;
            }
        }

        /// <summary>
        /// Ends the SSO subscription for the last request id. For web sessions that have a refresh
        /// token, it posts a revoke request with that token and the web client id and does not
        /// await it. The session is cleared in every case. The form body is built before the clear,
        /// so it still carries the old token.
        /// </summary>
        public void SignOut()
        {
            Logger.GetLogger<Authentication>().Information($"Authentication: SignOut");
            _pubApi?.UnsubscribeToTokenChange(_requestId);
            if (_hasWebSession)
            {
                if (!string.IsNullOrEmpty(_session?.refreshToken))
                {
                   
                    Logger.GetLogger<Authentication>().Information("Invalidating refresh token..");
                    // A form-encoded body with the refresh token and the client_id of the web
                    // client that issued it.
                    var data = new System.Collections.Generic.Dictionary<string, string>
                            {
                                { "token", _session.refreshToken },
                                { "client_id", _webClientId }
                            };
                    FormUrlEncodedContent body = new FormUrlEncodedContent(data);
                    TaskHelper.FireAndForgetExecute(

                        _httpClient.PostAsync(_config.cognitoServiceUrl + "/oauth2/revoke", body),
                        handleException: null, //Swallow ex and silently fail
                        handleFinally: null
                    );
                }
            }
            _session = new UserSession();
        }

        public async Task<CognitoResult> ResendVerificationCode(string email, CancellationToken ct)
        {
            // Asks Cognito to send the sign-up confirmation code again. InvalidParameterException
            // is read as the user already being confirmed, and UserNotFoundException as
            // UserNotFound.
            CognitoUser user = new CognitoUser(
                email,
                _config.cognitoClientId,
                _userPool,
                _provider,
                _config.cognitoClientSecret);
            try
            {
                return await TaskOrTimeout(user.ResendConfirmationCodeAsync(), ct);
            }
            catch (Exception e)
            {
                CognitoResult result = CognitoResult.UnknownError;
                string exceptionName = e.GetType().Name;

                if (exceptionName == "UserNotFoundException")
                    result = CognitoResult.UserNotFound;
                else if (exceptionName == "InvalidParameterException")
                    result = CognitoResult.UserAlreadyConfirmed;

                return result;
            }
        }

        public async Task<CognitoResult> VerifyEmail(string email, string confirmationCode, CancellationToken ct)
        {
            // Confirms the sign-up code for the email, and a CodeMismatchException gives
            // IncorrectVerificationCode. The message check below returns Success directly, ahead
            // of that mapped result.
            CognitoUser user = new CognitoUser(
                email,
                _config.cognitoClientId,
                _userPool,
                _provider,
                _config.cognitoClientSecret);
            try
            {
                return await TaskOrTimeout(user.ConfirmSignUpAsync(confirmationCode, true), ct);
            }
            catch (Exception e)
            {
                CognitoResult result = CognitoResult.UnknownError;
                string exceptionName = e.GetType().Name;
                if (exceptionName == "CodeMismatchException")
                {
                    result = CognitoResult.IncorrectVerificationCode;
                }

                // It's a strange case, but NotAuthorizedException are usually triggered if there was success signing in
                if (exceptionName == "NotAuthorizedException" && e.Message.Contains("status is CONFIRMED"))
                {
                    return CognitoResult.Success;
                }

                return result;
            }
        }

        public async Task<CognitoResult> ForgotPassword(string email, CancellationToken ct)
        {
            // Starts the password-reset flow. Here InvalidParameterException maps to
            // UserNotConfirmed, whereas in ResendVerificationCode it means the user is already
            // confirmed.
            CognitoUser user = new CognitoUser(
                email,
                _config.cognitoClientId,
                _userPool,
                _provider,
                _config.cognitoClientSecret);
            try
            {
                return await TaskOrTimeout(user.ForgotPasswordAsync(), ct);
            }
            catch (Exception e)
            {
                CognitoResult result = CognitoResult.UnknownError;
                string exceptionName = e.GetType().Name;

                if (exceptionName == "UserNotFoundException")
                    result = CognitoResult.UserNotFound;
                else if (exceptionName == "InvalidParameterException")
                    result = CognitoResult.UserNotConfirmed;

                return result;
            }
        }

        public async Task<CognitoResult> ConfirmPassword
        (
            string email,
            string confirmationCode,
            string newPassword,
            CancellationToken ct
        )
        {
            // Completes the reset with the emailed code and the new password.
            // CodeMismatchException and InvalidPasswordException get their own results; anything
            // else is UnknownError.
            CognitoUser user = new CognitoUser(
                email,
                _config.cognitoClientId,
                _userPool,
                _provider,
                _config.cognitoClientSecret);
            try
            {
                return await TaskOrTimeout(user.ConfirmForgotPasswordAsync(confirmationCode, newPassword), ct);
            }
            catch (Exception e)
            {
                CognitoResult result = CognitoResult.UnknownError;
                string exceptionName = e.GetType().Name;

                if (exceptionName == "CodeMismatchException")
                    result = CognitoResult.IncorrectVerificationCode;
                else if (exceptionName == "InvalidPasswordException")
                    result = CognitoResult.InvalidPassword;

                return result;
            }
        }

        /// <summary>
        /// Update the record of whether the user opts in to analytics
        /// </summary>
        public async Task<CognitoResult> CheckUserAttributeOptedInAnalytics(CancellationToken ct)
        {
            // Needs a signed-in _session: userId is read before the try, so a missing id throws to
            // the caller instead of returning UnknownError. The user details request carries only
            // the access token in SessionTokens, with an expiry one hour ahead.
            CognitoUser user = new CognitoUser(
                _session.userId.Value,
                _config.cognitoClientId,
                _userPool,
                _provider,
                _config.cognitoClientSecret);
            user.SessionTokens = new CognitoUserSession(null, _session.accessToken, null, default, DateTime.UtcNow.AddHours(1));

            try
            {
                // Consent becomes Accepted when the attribute equals "true", Declined for any
                // other value, and Unknown when the attribute is absent. The result is written
                // into _session, not returned.
                return await TaskOrTimeout(user.GetUserDetailsAsync(), ct, null, userResponse: userResponse =>
                {
                    // Default to unknown...
                    ConsentState consent = ConsentState.Unknown;

                    if (userResponse.UserAttributes != null)
                    {
                        foreach (var attr in userResponse.UserAttributes)
                        {
                            if (attr.Name == OPTED_IN_ANALYTICS_USER_VARIABLE_NAME)
                            {
                                consent = attr.Value == "true" ? ConsentState.Accepted : ConsentState.Declined;
                                break;
                            }
                        }
                    }

                    if (_session != null)
                    {
                        _session.analyticsConsent = consent;
                    }
                });
            }
            catch (Exception)
            {
                return CognitoResult.UnknownError;
            }
        }

        public async Task<CognitoResult> RefreshUserDetails(CancellationToken ct)
        {
            // Copies given_name, family_name and email from Cognito into the current _session in
            // place; any attribute not returned keeps its old value. Like the consent check, it
            // needs _session.userId and an access token.
            CognitoUser user = new CognitoUser(
                _session.userId.Value,
                _config.cognitoClientId,
                _userPool,
                _provider,
                _config.cognitoClientSecret);
            user.SessionTokens = new CognitoUserSession(null, _session.accessToken, null, default, DateTime.UtcNow.AddHours(1));

            try
            {
                return await TaskOrTimeout(user.GetUserDetailsAsync(), ct, null, userResponse: userResponse =>
                {
                    if (userResponse.UserAttributes != null)
                    {
                        foreach (var attr in userResponse.UserAttributes)
                        {
                            if (attr.Name == "given_name")
                            {
                                _session.givenName = attr.Value;
                            }
                            else if (attr.Name == "family_name")
                            {
                                _session.familyName = attr.Value;
                            }
                            else if (attr.Name == "email")
                            {
                                _session.email = attr.Value;
                            }
                        }
                    }
                });
            }
            catch (Exception)
            {
                return CognitoResult.UnknownError;
            }
        }

        /// <summary>
        /// Writes the consent attribute as "true" only for Accepted, and as "false" for both
        /// Declined and Unknown. EULA v2 is always marked as read. All three stored tokens go into
        /// SessionTokens for the update call.
        /// </summary>
        public async Task<CognitoResult> SetUserAttributeOptedInAnalytics(ConsentState consent, CancellationToken ct)
        {
            CognitoUser user = new CognitoUser(
                _session.userId.Value,
                _config.cognitoClientId,
                _userPool,
                _provider,
                _config.cognitoClientSecret);

            user.SessionTokens = new CognitoUserSession(_session.idToken, _session.accessToken, _session.refreshToken, default, DateTime.UtcNow.AddHours(1));

            var userAttributes = new System.Collections.Generic.Dictionary<string, string>
            {
                { OPTED_IN_ANALYTICS_USER_VARIABLE_NAME, consent == ConsentState.Accepted ? "true" : "false" },
                { READ_EULA_V_2_VARIABLE_NAME, "true" },
            };

            try
            {
                return await TaskOrTimeout(
                    user.UpdateAttributesAsync(userAttributes),
                    ct);
            }
            catch (Exception e)
            {
                // A NullReferenceException from the update is reported as Success; every other
                // exception is UnknownError.
                if (e.GetType().Name == "NullReferenceException")
                {
                    return CognitoResult.Success;
                }

                return CognitoResult.UnknownError;
            }
        }

        /// <summary>
        /// Custom attribute names shared by SignUp, the consent check and the consent update.
        /// Changing one of them separates what is written from what is read.
        /// </summary>
        private const string OPTED_IN_ANALYTICS_USER_VARIABLE_NAME = "custom:studio_ut_opt_in";
        private const string READ_EULA_V_2_VARIABLE_NAME = "custom:studio_eula_v2_read";

        /// <summary>
        /// Maps job areas to the stored strings, for example GameVrArDevelopment to "game_vr_ar".
        /// Any value not listed, including JobAreaNotSelected, becomes "other".
        /// </summary>
        private string MapJobArea(JobArea jobArea)
        {
            switch (jobArea)
            {
                case JobArea.AnimationVfx:
                    return "animation_vfx";
                case JobArea.GameVrArDevelopment:
                    return "game_vr_ar";
                case JobArea.AdvertisementCommunication:
                    return "advertisement_communication";
                case JobArea.Academic:
                    return "academic";
                case JobArea.SportsHealth:
                    return "sports_health";
                case JobArea.Other:
                    return "other";
                default:
                    return "other";
            }
        }

        /// <summary>
        /// Maps organization sizes to range strings, for example ElevenPlus to "11_50" and
        /// FiveHundredPlus to the open-ended "500_". Values not listed, including
        /// OrgSizeNotSelected, fall back to "1".
        /// </summary>
        private static string MapOrganizationSize(OrganizationSize size)
        {
            switch (size)
            {
                case OrganizationSize.One:
                    return "1";
                case OrganizationSize.TwoPlus:
                    return "2_10";
                case OrganizationSize.ElevenPlus:
                    return "11_50";
                case OrganizationSize.FiftyPlus:
                    return "51_200";
                case OrganizationSize.TwoHundredPlus:
                    return "201_500";
                case OrganizationSize.FiveHundredPlus:
                    return "500_";
                default:
                    return "1";
            }
        }

        /// <summary>
        /// Races mainTask against a delay of _timeoutSeconds; 6 s gives Task.Delay(6000). If
        /// mainTask finishes first it is awaited, which rethrows any exception into the caller's
        /// catch, and the result is passed to whichever callback was supplied. response needs a
        /// Task&lt;AuthFlowResponse&gt; and userResponse a Task&lt;GetUserResponse&gt;, or the cast
        /// throws. Success is returned after the callback runs.
        /// </summary>
        async Task<CognitoResult> TaskOrTimeout
        (
            Task mainTask,
            CancellationToken ct,
            Action<AuthFlowResponse> response = null,
            Action<GetUserResponse> userResponse = null
        )
        {
            // Cancelling ct completes this delay as canceled, which also ends the race early.
            Task cancellableTimeoutTask = Task.Delay(_timeoutSeconds * 1000, ct);

            if 
            ( 
                (await Task.WhenAny(mainTask, cancellableTimeoutTask)) 
                == mainTask 
            )
            {
                if (response != null)
                {
                    // advance to the next await and get the result
                    response(await (Task<AuthFlowResponse>)mainTask);
                }
                else if (userResponse != null)
                {
                    userResponse(await (Task<GetUserResponse>)mainTask);
                }
                else
                {
                    await mainTask;
                }

                return CognitoResult.Success;
            }
            else
            {
                // After Timeout, this object might be in an invalid state.
                _provider.Dispose();
                // The client and user pool are rebuilt from the current _config after disposal.
                // The abandoned SDK task is left running and its result is never observed.
                InitProvider();

                // Cancellation maps to AppWillTerminate, and a delay that simply ran out maps to
                // Timeout.
                return cancellableTimeoutTask.IsCanceled ? CognitoResult.AppWillTerminate : CognitoResult.Timeout;
            }
        }

        /// <summary>
        /// Builds the SDK client against the config's service URL in USEast1, with anonymous
        /// credentials, no retries, and a timeout half a second under _timeoutSeconds (5.5 s
        /// against 6 s by default), which lets the SDK time out before TaskOrTimeout's delay. The
        /// user pool is then rebuilt on the new client with the client id and secret currently in
        /// _config.
        /// </summary>
        private void InitProvider()
        {
            AmazonCognitoIdentityProviderConfig config = new AmazonCognitoIdentityProviderConfig()
            {
                ServiceURL = _config.cognitoServiceUrl,
                RegionEndpoint = RegionEndpoint.USEast1,
                MaxErrorRetry = 0,
                Timeout = TimeSpan.FromSeconds(_timeoutSeconds - 0.5)
            };
            _provider = new AmazonCognitoIdentityProviderClient(new Amazon.Runtime.AnonymousAWSCredentials(), config);
            _userPool = new CognitoUserPool(
                _config.cognitoUserPoolId,
                _config.cognitoClientId,
                _provider,
                _config.cognitoClientSecret);
        }

        /// <summary>
        /// Shifts every UTF-16 code unit by shift and wraps results outside 0 to 65535 by adding or
        /// subtracting 65535. This class uses it on the encoded client ids and secrets above.
        /// </summary>
        internal static string Trans(string source, short shift)
        {
            int MAXIMUM = Convert.ToInt32('\uFFFF');
            int MINIMUM = Convert.ToInt32('\u0000');

            char[] chars = source.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                // For a code of 10 and a shift of -20 the sum is -10, which wraps to 65525. For
                // 65530 and a shift of 10 it is 65540, which wraps to 5.
                int value = Convert.ToInt32(chars[i]) + shift;
                if (value > MAXIMUM)
                {
                    value -= MAXIMUM;
                }
                else if (value < MINIMUM)
                {
                    value += MAXIMUM;
                }

                chars[i] = Convert.ToChar(value);
            }
            return new string(chars);
        }
    }
}
