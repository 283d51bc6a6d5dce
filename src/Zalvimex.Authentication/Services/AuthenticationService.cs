/*
 * Talks to the OIDC provider through one Duende OidcClient: interactive authorization code login
 * with PKCE over an IAuthorizationChannel session, silent renewal with a refresh token, and logout
 * preceded by refresh token revocation. Tokens reach the caller through a Tokens object passed to
 * the responseHandler callback. Refresh failures are sorted into SessionExpiredException, for
 * OAuth error codes meaning the grant is unusable, and TransientAuthenticationException for the
 * rest, which callers use to decide whether to drop the session. HTTP traffic goes through clients
 * from IProxyClient, and discovery accepts issuers and endpoints that start with the authority's
 * domain.
 */
using Duende.IdentityModel;
using Duende.IdentityModel.Client;
using Duende.IdentityModel.OidcClient;
using Duende.IdentityModel.OidcClient.Browser;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Zalvimex.Authentication.Channels;
using Zalvimex.Authentication.Configuration;
using Zalvimex.Authentication.Configuration.Constants;
using Zalvimex.Authentication.Helpers;
using Zalvimex.Authentication.Shared.Interfaces;
using Zalvimex.Authentication.Shared.Models;
using Zalvimex.Common.Shared.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;



namespace Zalvimex.Authentication.Services
{


    



    public class AuthenticationService : IAuthenticationService
    {

        #region Fields

        private readonly IOptionsMonitor<AuthenticationSettings> _authenticationSettings;

        private readonly ILogger<AuthenticationService> _logger;

        private readonly IProxyClient _proxyClient;

        private readonly IAuthorizationChannel _authorizationChannel;

        /// <summary>
        /// Built once at construction from the settings values at that moment, so later option
        /// changes do not reach it; RequestTokenAsync sets its RedirectUri per session.
        /// </summary>
        private readonly OidcClient _oidcClient;

        #endregion

        #region Constructor

        public AuthenticationService(IOptionsMonitor<AuthenticationSettings> authenticationSettings, ILogger<AuthenticationService> logger, IProxyClient proxyClient,
            IAuthorizationChannel authorizationChannel)
        {
            _authenticationSettings = authenticationSettings;

            _logger = logger;

            _proxyClient = proxyClient;

            _authorizationChannel = authorizationChannel;

            // FilterClaims false keeps every claim and LoadProfile false skips the userinfo call;
            // Browser is only used by OidcClient.LogoutAsync here, since login drives its own
            // browser through the session, and every HTTP client comes from IProxyClient.
            OidcClientOptions options = new()
            {

                Authority = _authenticationSettings.CurrentValue.Authority,
                ClientId = _authenticationSettings.CurrentValue.ClientId, 
                TokenClientCredentialStyle = ClientCredentialStyle.PostBody,
                Scope = AuthenticationConstants.Scopes,
                FilterClaims = false,
                Browser = _authorizationChannel.LogoutBrowser,
                PostLogoutRedirectUri = _authorizationChannel.PostLogoutRedirectUri,
                Policy = new Policy()
                {
                    Discovery = new DiscoveryPolicy
                    {
                        AuthorityValidationStrategy = new DomainAuthorityValidationStrategy(),
                    }
                },
                LoadProfile = false,
                HttpClientFactory = options => proxyClient.CreateHttpClientArgs()
            };

            _oidcClient = new(options);
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Revokes the refresh token first, with failures only logged, then sends the end-session
        /// request with the id token as hint when one is held; an error result throws, anything
        /// else returns true.
        /// </summary>
        public async Task<bool> LogoutAsync(string refreshToken, string idToken)
        {
            if (!string.IsNullOrEmpty(refreshToken))
            {
                await this.RevokeRefreshTokenAsync(refreshToken);
            }

            LogoutRequest request = new LogoutRequest();

            if (!string.IsNullOrEmpty(idToken))
            {
                request.IdTokenHint = idToken;
            }

            // sends the logout request
            LogoutResult result = await _oidcClient.LogoutAsync(request);

            // checks for errors
            if (result.IsError)
            {
                throw new Exception($"Error: {result.Error}");
            }

            return true;
        }

        

        /// <summary>
        /// Interactive login when refreshToken is null or empty, silent refresh otherwise; returns
        /// what responseHandler returns. Session-expired and transient exceptions are rethrown, and
        /// any other exception, including one from responseHandler, is logged and becomes false.
        /// </summary>
        public async Task<bool> LoginAsync(Func<Tokens, bool> responseHandler, string refreshToken = null)
        {
            try
            {

                Tokens response = string.IsNullOrEmpty(refreshToken) ? await this.RequestTokenAsync() : await this.RefreshTokenAsync(refreshToken);

                return responseHandler.Invoke(response);
            }
            catch (TransientAuthenticationException e)
            {
                _logger.LogDebug(e, $"Transient failure to refresh the token '{e.Message}'");
                throw; // rethrow for the caller to handle
            }
            catch (SessionExpiredException e)
            {
                _logger.LogInformation(e, $"Session expired '{e.Message}'");
                throw; // rethrow for the caller to clear the session
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"Failed to login '{e.Message}'");
                return false;
            }
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Best effort: discovery or revocation errors and exceptions are only logged so logout
        /// continues; a separate discovery request with the same policy finds the revocation
        /// endpoint, and the client id goes in the body with no secret.
        /// </summary>
        private async Task RevokeRefreshTokenAsync(string refreshToken)
        {
            try
            {
                using HttpClient httpClient = _proxyClient.CreateHttpClientArgs();

                DiscoveryDocumentResponse disco =
                    await httpClient.GetDiscoveryDocumentAsync(new DiscoveryDocumentRequest()
                    {
                        Address = _oidcClient.Options.Authority,
                        Policy = _oidcClient.Options.Policy.Discovery
                    });

                if (disco.IsError)
                {
                    _logger.LogError($"Failed to revoke refresh token, discovery error '{disco.Error}'");
                    return;
                }

                TokenRevocationResponse response = await httpClient.RevokeTokenAsync(new TokenRevocationRequest()
                {
                    Address = disco.RevocationEndpoint,
                    ClientId = _oidcClient.Options.ClientId,
                    ClientCredentialStyle = ClientCredentialStyle.PostBody,

                    Token = refreshToken,
                    TokenTypeHint = OidcConstants.TokenTypes.RefreshToken
                });

                if (response.IsError)
                {
                    _logger.LogError($"Failed to revoke refresh token '{response.Error}'");
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"Failed to revoke refresh token '{e.Message}'");
            }
        }
        /// <summary>
        /// One interactive login: prepare the PKCE state and start URL, give the session the
        /// expected state, open the browser, wait for the callback and let OidcClient validate and
        /// redeem it. The finally reports the error, null on success, and ends the session with
        /// whether the browser was opened.
        /// </summary>
        private async Task<Tokens> RequestTokenAsync()
        {

            IAuthorizationSession session = await _authorizationChannel.StartAsync();

            string error = null;
            bool browserOpened = false;

            try
            {



                try
                {
                    // Authenticate using a standard authorization code flow with PKCE.

                    _oidcClient.Options.RedirectUri = session.RedirectUri;

                    // RedirectUri was set on the shared options just before this call, so the
                    // authorize request built here uses this session's URI; TokensManager's
                    // semaphore keeps two logins from overwriting it.
                    AuthorizeState authorizeState = await _oidcClient.PrepareLoginAsync();

                    // checks for errors
                    if (authorizeState.IsError)
                    {
                        error = authorizeState.Error;
                        throw new Exception($"Error: {authorizeState.Error}");
                    }

                    // Stored on the session before the browser opens, so it is in place when the
                    // callback arrives.
                    session.ExpectedState = authorizeState.State;

                    session.OpenBrowser(authorizeState.StartUrl);

                    // Set only after OpenBrowser returns, so EndAsync receives false when
                    // preparing or opening failed.
                    browserOpened = true;

                    string response = await session.WaitForCallbackAsync();

                    // to complete the login we call out to Duende.OidcClients ProcessReponseAsync function
                    LoginResult result = await _oidcClient.ProcessResponseAsync(response, authorizeState);

                    if (result.IsError)
                    {
                        error = result.Error;
                        throw new Exception($"Error: {result.Error}");
                    }

                    return new Tokens()
                    {
                        AccessToken = result.AccessToken, // access token
                        RefreshToken = result.RefreshToken, // refresh token
                        IdToken = result.IdentityToken ?? string.Empty
                    };
                }
                catch (Exception e)
                {
                    // Keeps an OidcClient error captured above, otherwise uses the exception
                    // message, so CompleteLogin gets a reason for every failure.
                    error ??= e.Message;
                    throw;
                }

            }
            finally
            {
                session.CompleteLogin(error);

                await session.EndAsync(browserOpened);
            }
        }


        /// <summary>
        /// Exceptions from the refresh call, such as network failures, become
        /// TransientAuthenticationException; an error result is sorted by its OAuth code. Example:
        /// invalid_grant, as for a revoked or expired refresh token, becomes
        /// SessionExpiredException, while server_error falls to the default and is transient.
        /// </summary>
        private async Task<Tokens> RefreshTokenAsync(string refreshToken)
        {
            Duende.IdentityModel.OidcClient.Results.RefreshTokenResult refreshResult;
            try
            {
                refreshResult = await _oidcClient.RefreshTokenAsync(refreshToken);
            }
            catch (Exception e)
            {
                throw new TransientAuthenticationException($"Error: {e.Message}", e);
            }

            if (refreshResult.IsError)
            {
                switch (refreshResult.Error)
                {
                    case "invalid_request":
                    case "invalid_client":
                    case "invalid_grant":
                    case "unauthorized_client":
                    case "unsupported_grant_type":
                    case "invalid_scope":
                        // non transient errors that are related to session expiry
                        throw new SessionExpiredException($"Error: {refreshResult.Error}");
                    default:
                        // assume that the rest are transient
                        throw new TransientAuthenticationException($"Error: {refreshResult.Error}");
                }
            }


            // A missing id token becomes empty; SetTokens stores it, so a later LogoutAsync sends
            // no id token hint.
            return new Tokens()
            {
                AccessToken = refreshResult.AccessToken, // access token
                RefreshToken = refreshResult.RefreshToken, // refresh token
                IdToken = refreshResult.IdentityToken ?? string.Empty // In the case of a refresh the response might not have an id_token
            };
        }

        


        #endregion

        #region Internal Class

        /// <summary>
        /// Accepts an issuer or endpoint only when it starts with the string
        /// GetAuthorityDomainFromAbsoluteUri derives from the authority.
        /// </summary>
        private class DomainAuthorityValidationStrategy : IAuthorityValidationStrategy
        {
           

            public AuthorityValidationResult IsIssuerNameValid(string issuerName, string expectedAuthority)
            {
                string authorityDomainUri = AuthenticationHelpers.GetAuthorityDomainFromAbsoluteUri(expectedAuthority);
                if (!issuerName.StartsWith(authorityDomainUri))
                {
                    return AuthorityValidationResult.CreateError($"Issuer name is does not start with '{authorityDomainUri}'");
                }
                else
                {
                    return AuthorityValidationResult.SuccessResult;
                }

                
            }
            /// <summary>
            /// Only the first expected authority is used, and First throws if the sequence is
            /// empty.
            /// </summary>
            public AuthorityValidationResult IsEndpointValid(string endpoint, IEnumerable<string> expectedAuthority)
            {
                string authorityDomainUri = AuthenticationHelpers.GetAuthorityDomainFromAbsoluteUri(expectedAuthority.First());
                if (!endpoint.StartsWith(authorityDomainUri))
                {
                    return AuthorityValidationResult.CreateError($"Endpoint does not start with '{authorityDomainUri}'");
                }
                else
                {
                    return AuthorityValidationResult.SuccessResult;
                }
            }
        }
        #endregion
    }
}
