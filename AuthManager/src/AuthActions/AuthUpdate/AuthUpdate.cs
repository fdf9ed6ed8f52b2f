/*
 * Exchanges a refresh token for a new access token through a WebClientTokenO2 built once from the
 * config's token URL, client id, timeout and retry count. A response carrying the
 * ErrorCodeTokenNotFound code becomes an empty TokensDataHolder instead of an error. Any other
 * error becomes a RefreshError AuthException.
 */
using System;
using System.Threading.Tasks;
using AuthManager.Exceptions;
using AuthManager.WebClientAuth.TokenO2;
using NLog;

namespace AuthManager.AuthActions.AuthUpdate
{
    internal class AuthUpdate : IAuthUpdate
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly WebClientTokenO2 _clientO2;
        private static readonly string ErrorCodeTokenNotFound = "6";

        public AuthUpdate(AuthServiceConfig config)
        {
            _clientO2 = new WebClientTokenO2(config.UrlTokenO2, config.ClientId, config.TimeoutSec,
                config.RetryAttempts);
        }

        public async Task<TokensDataHolder> GetToken(string refreshToken)
        {
            // Only null skips the request and yields an empty holder; an empty string is still
            // sent.
            if (refreshToken == null)
            {
                if (Logger.IsDebugEnabled) Logger.Debug("Refresh-токен пустой.");
                return new TokensDataHolder();
            }

            var body = await _clientO2.GetToken(refreshToken);

            if (body.Error != null || body.ErrorCode != null)
            {
                if (body.ErrorCode == ErrorCodeTokenNotFound)
                {
                    Logger.Warn(
                        "При обмене refresh-токена на access-токен получен код ошибки \"6\" \"Токен не найден\"");
                    return new TokensDataHolder();
                }

                throw AuthException.CreateRefresh(body.GetErrorMessage());
            }

            // The response's refresh token is not used, and the caller's one is kept. Expiry is in
            // local time: ExpiresIn 3600 at 10:00 gives 11:00.
            return new TokensDataHolder
            {
                AccessToken = body.AccessToken,
                RefreshToken = refreshToken,
                Expiry = DateTime.Now.AddSeconds(body.ExpiresIn)
            };
        }
    }
}
