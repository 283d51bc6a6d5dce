/*
 * Holds the access, refresh and id tokens for the process, obtains and renews them through
 * IAuthenticationService, and reports outcomes through login and logout events. A one-slot
 * semaphore serializes every method that replaces tokens, and IAuthenticationService calls
 * SetTokens back while it is held. The refresh token is loaded from IRefreshTokenStore at
 * construction and saved or cleared on each change, which is what lets TryAutoLoginAsync resume a
 * session at startup. Events are raised only after the semaphore is released, because a successful
 * login event reads the token through GetAccessTokenAsync, which takes the semaphore again.
 */
using Duende.IdentityModel;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Zalvimex.Authentication.Configuration;
using Zalvimex.Authentication.Configuration.Constants;
using Zalvimex.Authentication.Helpers;
using Zalvimex.Authentication.Shared.Interfaces;
using Zalvimex.Authentication.Shared.Models;
using Zalvimex.Authentication.Shared.Models.Events;
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;

namespace Zalvimex.Authentication.Managers
{


    public class TokensManager : ITokensManager
    {

        #region Events

        public event EventHandler<LoginEventArgs> OnLoginCompleted = null;
        public event EventHandler<LogoutEventArgs> OnLogoutCompleted = null;

        #endregion

        #region Fields

        private readonly IOptionsMonitor<AuthenticationSettings> _authenticationSettings;

        private readonly ILogger<TokensManager> _logger;

        private readonly IAuthenticationService _authenticationService;

        /// <summary>
        /// Not reentrant: code that holds it must not call GetAccessTokenAsync or another locking
        /// method, or it waits on itself.
        /// </summary>
        private readonly SemaphoreSlim _semaphore = new(1, 1);

        private string _refreshToken = string.Empty;

        private string _accessToken = string.Empty;

        private string _idToken = string.Empty;

        private readonly IRefreshTokenStore _refreshTokenStore;

        #endregion

        #region Constructor

        public TokensManager(IOptionsMonitor<AuthenticationSettings> authenticationSettings, ILogger<TokensManager> logger,
            IAuthenticationService authenticationService, IRefreshTokenStore refreshTokenStore)
        {
            _authenticationService = authenticationService;

            _refreshTokenStore = refreshTokenStore;

            _authenticationSettings = authenticationSettings;

            _logger = logger;

            // try to load existing refresh token
            string storedRefreshToken = _refreshTokenStore.Load();
            // With nothing stored, _refreshToken stays empty and TryAutoLoginAsync returns without
            // raising any event.
            if (!string.IsNullOrEmpty(storedRefreshToken))
            {
                _refreshToken = storedRefreshToken;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// A SessionExpiredException for the stored token clears it and raises no event, since no
        /// user was logged in; other exceptions are only logged and raise a failed login event,
        /// keeping the refresh token for a later try.
        /// </summary>
        public async Task TryAutoLoginAsync()
        {
            if (!string.IsNullOrEmpty(_refreshToken))
            {
                bool isSuccess = false;
                bool sessionExpired = false;
                try
                {
                    await _semaphore.WaitAsync();

                    // we have a locally stored refresh token, so try to use that to log in
                    isSuccess = await _authenticationService.LoginAsync(SetTokens, _refreshToken);

                }
                catch (SessionExpiredException e)
                {
                    // we should just continue with not-yet-logged-in state since this is only
                    // an "auto login" attempt.
                    _logger.LogInformation(e, $"Stored session expired: {e.Message}");

                    ClearTokens();

                    sessionExpired = true;
                }
                catch (Exception e)
                {
                    _logger.LogError(e, $"Failed to auto login due to: {e.Message}");
                }
                finally
                {
                    _semaphore.Release();

                    // dont raise event that would lead to logout as user is not even logged in
                    if (!sessionExpired)
                    {
                        await LoginCompletedAsync(isSuccess);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike HasSession this also rejects a token within 30 seconds of expiry; it reads the
        /// field without the semaphore and never refreshes.
        /// </summary>
        public bool IsAuthenticated()
        {
            if (string.IsNullOrEmpty(_accessToken))
            {
                return false;
            }
            else
            {
                JwtSecurityToken securityToken = new JwtSecurityToken(_accessToken);
                return this.CheckAccessTokenIsStillValid(securityToken);
            }
        }

        /// <summary>
        /// True for any held access token, even an expired one that GetAccessTokenAsync could still
        /// refresh.
        /// </summary>
        public bool HasSession()
        {
            return !string.IsNullOrEmpty(_accessToken);
        }

        /// <summary>
        /// Passed as the responseHandler to IAuthenticationService.LoginAsync and runs under the
        /// caller's semaphore; it replaces all three fields, so a refresh without an id token
        /// leaves _idToken empty, and it persists the returned refresh token for the next start.
        /// </summary>
        private bool SetTokens(Tokens tokenResponse)
        {
            _refreshToken = tokenResponse.RefreshToken;
            _accessToken = tokenResponse.AccessToken;
            _idToken = tokenResponse.IdToken;

            // Persist the refresh token so it can be loaded on next app start
            _refreshTokenStore.Save(_refreshToken);

            return true;
        }

        private void ClearTokens()
        {
            _refreshToken = "";
            _accessToken = "";
            _idToken = "";

            // Remove persisted refresh token for this user
            _refreshTokenStore.Clear();
        }

        /// <summary>
        /// For callers that cannot await: returns the token only if it parses and is more than 30
        /// seconds from expiry, otherwise null, and never refreshes.
        /// </summary>
        public string GetCurrentAccessToken()
        {
            string token = _accessToken;
            if (string.IsNullOrEmpty(token))
            {
                return null;
            }

            try
            {
                JwtSecurityToken securityToken = new JwtSecurityToken(token);
                return this.CheckAccessTokenIsStillValid(securityToken) ? token : null;
            }
            catch (ArgumentException)
            {
                // Token format invalid
                return null;
            }
        }

        private bool CheckAccessTokenIsStillValid(JwtSecurityToken securityToken)
        {
            // Expiry is moved 30 seconds earlier so a token is not handed out just before it
            // lapses. Example: ValidTo 10:00:00 UTC and now 09:59:40 gives 10:00:10, which is not
            // before ValidTo, so the token is invalid.
            DateTime currentDateTime = DateTime.UtcNow.AddSeconds(30);
            if (currentDateTime >= securityToken.ValidTo)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Takes the first azp or client_id claim and requires it to equal the configured ClientId,
        /// and requires the issuer to start with the domain derived from the configured Authority;
        /// throws when neither claim exists.
        /// </summary>
        private bool CheckTokenIssuer(JwtSecurityToken securityToken)
        {
            // Validate whether the access token issuer is the token producer
            Claim clientIdClaim = securityToken.Claims.FirstOrDefault(c => c.Type is JwtClaimTypes.AuthorizedParty or JwtClaimTypes.ClientId);

            if (clientIdClaim == null) throw new NullReferenceException("client id claim should not be null");

            if (_authenticationSettings.CurrentValue.ClientId != clientIdClaim.Value)
            {
                return false;
            }

            if (!securityToken.Issuer.StartsWith(AuthenticationHelpers.GetAuthorityDomainFromAbsoluteUri(_authenticationSettings.CurrentValue.Authority)))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns a usable token, refreshing it under the semaphore when it is within 30 seconds
        /// of expiry. No session or a rejected refresh clears the tokens, raises a session-expired
        /// logout and throws SessionExpiredException; any other refresh failure throws
        /// TransientAuthenticationException and keeps the tokens.
        /// </summary>
        public async Task<string> GetAccessTokenAsync()
        {
            bool sessionExpired = false;

            string accessToken;

            await _semaphore.WaitAsync();

            try
            {
                if (string.IsNullOrEmpty(_accessToken))
                {
                    throw new SessionExpiredException("No session");
                }

                JwtSecurityToken securityToken = new JwtSecurityToken(_accessToken);

                if (!this.CheckAccessTokenIsStillValid(securityToken))
                {
                    try
                    {
                        if (string.IsNullOrEmpty(_refreshToken))
                        {
                            throw new SessionExpiredException("No refresh token");
                        }

                        // IAuthenticationService.LoginAsync returns false for errors it does not
                        // rethrow; mapping that to a transient error keeps the tokens so a later
                        // call can retry.
                        if (!await _authenticationService.LoginAsync(this.SetTokens, _refreshToken))
                        {
                            throw new TransientAuthenticationException("Failed to refresh the access token");
                        }
                    }
                    catch (SessionExpiredException e)
                    {
                        // this will end-up logging out
                        _logger.LogInformation(e, $"Session expired: {e.Message}");

                        this.ClearTokens();

                        sessionExpired = true;
                        throw;
                    }
                }

                if (!this.CheckTokenIssuer(securityToken))
                {
                    throw new Exception("Invalid token issuer");
                }

                // Read under the semaphore: a concurrent logout clears the field.
                accessToken = _accessToken;
            }
            finally
            {
                // sessionExpired is set only by the rethrowing catch, so this logout event fires
                // while SessionExpiredException propagates to the caller.
                _semaphore.Release();

                // must stay outside of semaphore since we may be raising logout event
                if (sessionExpired)
                {
                    // raise session expired event => will lead to logged out state
                    this.LogoutCompleted(true, true);
                }
            }



            return accessToken;
        }

        /// <summary>
        /// Interactive browser login. A token that fails CheckTokenIssuer is cleared and counted as
        /// failure; every failure is logged and returned as false, and the login event is raised
        /// after the semaphore is released.
        /// </summary>
        public async Task<bool> LoginAsync()
        {
            bool res = false;

            await _semaphore.WaitAsync();

            try
            {
                res = await _authenticationService.LoginAsync(this.SetTokens);
                if (res)
                {
                    // SetTokens has already stored the new tokens, so this checks the token just
                    // received.
                    if (!this.CheckTokenIssuer(new JwtSecurityToken(_accessToken)))
                    {
                        this.ClearTokens();
                        throw new Exception("Invalid token issuer");
                    }
                }

            }
            catch (Exception e)
            {
                _logger.LogError(e, $"Failed to login: '{e.Message}'");
                res = false;
            }
            finally
            {
                _semaphore.Release();

            }

            await this.LoginCompletedAsync(res);

            return res;

        }

        /// <summary>
        /// On success fetches the token through GetAccessTokenAsync, so no caller may hold the
        /// semaphore here, and builds the event's principal from the token's claims.
        /// </summary>
        protected virtual async Task LoginCompletedAsync(bool success)
        {
            LoginEventArgs args = new LoginEventArgs() { IsSuccess = success };
            if (success) {
                string token = await this.GetAccessTokenAsync();

                JwtSecurityToken securityToken = new JwtSecurityToken(token);

                args.User = new ClaimsPrincipal(new ClaimsIdentity(securityToken.Claims));
            }
            
            OnLoginCompleted?.Invoke(this, args);


        }

        /// <summary>
        /// Tokens are cleared in finally, so the local session ends even when revocation or the
        /// end-session call throws; the returned value only reports the remote logout.
        /// </summary>
        public async Task<bool> LogoutAsync()
        {
            bool res = false;

            await _semaphore.WaitAsync();

            try
            {
                res = await _authenticationService.LogoutAsync(_refreshToken, _idToken);

            }
            catch (Exception e)
            {
                _logger.LogError(e, $"Failed to logout: '{e.Message}'");
            }
            finally
            {
                this.ClearTokens();

                _semaphore.Release();

            }

            // RAISED LOGOUT WHETHER IT FAILED OR NOT. IMPORTANT

            this.LogoutCompleted(res);

            return res;
        }

        /// <summary>
        /// sessionExpired lets handlers tell an expiry-driven logout, raised by
        /// GetAccessTokenAsync, from one the user requested.
        /// </summary>
        protected virtual void LogoutCompleted(bool success, bool sessionExpired = false)
        {
            LogoutEventArgs args = new LogoutEventArgs() { IsSuccess = success, SessionExpired = sessionExpired };
            OnLogoutCompleted?.Invoke(this, args);
        }

        #endregion

    }
}
