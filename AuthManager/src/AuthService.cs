/*
 * Takes the access token from the token service, else renews it through AuthUpdate, else logs in
 * with the SSO or browser class that UseSso picks. A token from renewal or login is saved back
 * under the user's mail. The semaphore makes reading, renewing and saving one step per caller.
 * ResetConfig swaps the config and passes the client id to the token service.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AuthManager.AuthLogin;
using AuthManager.Credentials.TokenService;

namespace AuthManager
{
    /// <summary>
    /// Gives the cached access token while it is valid, else renews it with the refresh token, else
    /// signs the user in. One request at a time, so parallel callers share one sign-in.
    /// </summary>
    public class AuthService : IAuthService
    {
        private readonly ITokenService _tokenService;
        private readonly SemaphoreSlim _locker = new SemaphoreSlim(1, 1);
        private AuthServiceConfig _config;

        public AuthService(AuthServiceConfig config, ITokenService tokenService)
        {
            _tokenService = tokenService;
            ResetConfig(config);
        }

        public async Task<string> GetAccessToken(string userMail)
        {
            await _locker.WaitAsync();
            try
            {
                // Copied once, so a ResetConfig during the awaits below cannot mix two configs in
                // one request.
                var config = _config;
                var tokens = _tokenService.Get(userMail);
                if (IsValid(tokens))
                    return tokens.AccessToken;

                // tokens may be null here, and then a null refresh token is passed.
                tokens = await new AuthActions.AuthUpdate.AuthUpdate(config).GetToken(tokens?.RefreshToken);
                if (!IsValid(tokens))
                    tokens = await CreateLogin(config).GetToken(userMail);

                _tokenService.Save(userMail, tokens);
                return tokens.AccessToken;
            }
            finally
            {
                _locker.Release();
            }
        }

        public void InvalidateAccessToken(string userMail)
        {
            _tokenService.InvalidateAccessToken(userMail);
        }

        public void ResetConfig(AuthServiceConfig config)
        {
            _config = config;
            _tokenService.SetClientId(config.ClientId);
        }

        /// <summary>
        /// Compares with local time. For example, an Expiry equal to now already counts as expired,
        /// and an empty access token is invalid whatever its expiry.
        /// </summary>
        private static bool IsValid(TokensDataHolder tokens)
            => !string.IsNullOrEmpty(tokens?.AccessToken) && tokens.Expiry > DateTime.Now;

        private static IAuthLogin CreateLogin(AuthServiceConfig config)
            => config.UseSso ? new AuthLoginSSO(config) : new AuthLoginO2(config);
    }
}
