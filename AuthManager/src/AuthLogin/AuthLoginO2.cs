/*
 * Performs the OAuth2 authorization-code login in the browser. GetToken first awaits the UI's
 * Start. GetTokenO2 then builds the login URL and state, starts the callback listener, hands the
 * URL to Process.Start and waits for the code, which GetTokenByCode exchanges for tokens. The UI's
 * cancellation token is wired to stop the listener, which ends the wait as a user cancel. The URL,
 * the listener and the token exchange share one redirect URI.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using AuthManager.Exceptions;
using AuthManager.WebClientAuth.TokenLoginO2;
using NLog;

namespace AuthManager.AuthLogin
{
    internal class AuthLoginO2 : IAuthLogin
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly WebClientTokenLoginO2 _tokenLoginO2;
        private readonly AuthLoginUrlGenerator _authLoginUrlGenerator;
        private readonly AuthCallbackService _callbackService;
        private readonly IAuthO2UI _authO2UI;
        private static readonly string ErrorCodeTokenNotFound = "6";
        private static readonly string LocalHostAddress = "http://localhost";
        private static readonly int DefaultHttpPort = 80;

        public AuthLoginO2(AuthServiceConfig config)
        {
            string redirectUri = LocalHostAddress;
            if (config.LocalCallBackPort != DefaultHttpPort)
                redirectUri = $"{redirectUri}:{config.LocalCallBackPort}";
            _tokenLoginO2 = new WebClientTokenLoginO2(config.UrlTokenO2, config.ClientId, config.ClientSecret,
                redirectUri, config.TimeoutSec, config.RetryAttempts);
            _authLoginUrlGenerator = new AuthLoginUrlGenerator(config.UrlLoginO2, config.ClientId, redirectUri,
                config.Scopes);
            _callbackService = new AuthCallbackService(redirectUri, config.CallbackServerWaitingMs);

            // The UI factory from the config is invoked once here, so every login on this instance
            // reuses the same UI object.
            _authO2UI = config.OAuth2InfoCallbackFunc.Invoke();
        }

        public async Task<TokensDataHolder> GetToken(string userMail)
        {
            Logger.Debug("Начало OAuth2-авторизации.");

            var cancellationTokenSource = new CancellationTokenSource();
            var startResult = await _authO2UI.Start(cancellationTokenSource);

            // A false result from Start aborts before the listener or the browser is touched.
            if (!startResult)
                throw AuthException.UserCancelError();

            cancellationTokenSource.Token.Register(() => { _callbackService.Stop(); });

            try
            {
                return await GetTokenO2(userMail);
            }
            finally
            {
                // This runs after success and after failure once Start has returned true. The
                // source is disposed only after the UI is closed.
                _authO2UI.TryToClose();
                cancellationTokenSource.Dispose();
            }
        }

        private async Task<TokensDataHolder> GetTokenO2(string userMail)
        {
            string code = null;
            try
            {
                // GetFullUri must come first, because it creates the state that GetParamState
                // returns.
                var url = _authLoginUrlGenerator.GetFullUri();
                var paramState = _authLoginUrlGenerator.GetParamState();
                // Starting the listener before the URL is opened lets the redirect be received as
                // soon as the browser follows it.
                _callbackService.Start();
                if (Logger.IsDebugEnabled)
                    Logger.Debug($"Открывается ссылка в браузере для OAuth2-автозизации:\r\n{url}");
                Process.Start(url);
                code = await _callbackService.GetResultCode(paramState);

                if (Logger.IsDebugEnabled)
                    Logger.Debug($"Получен code для авторизации.");
            }
            catch (AuthException)
            {
                throw;
            }
            catch (Exception e)
            {
                // Other failures are wrapped with status Other, and only their message is kept.
                throw new AuthException(e.Message);
            }
            finally
            {
                // Every outcome, errors included, waits five seconds before the listener stops, so
                // results and exceptions surface five seconds later.
                await Task.Delay(TimeSpan.FromSeconds(5));
                _callbackService.Stop();
            }

            if (string.IsNullOrEmpty(code))
                throw new AuthException("Received empty code");
            return await GetTokenByCode(code);
        }

        private async Task<TokensDataHolder> GetTokenByCode(string code)
        {
            if (code == null)
            {
                return new TokensDataHolder();
            }


            var body = await _tokenLoginO2.GetToken(code);

            if (body.Error != null || body.ErrorCode != null)
            {
                if (body.ErrorCode == ErrorCodeTokenNotFound)
                {
                    Logger.Warn(
                        "При обмене code на access-токен получен код ошибки \"6\" \"Токен не найден\"");
                    return new TokensDataHolder();
                }

                throw AuthException.CreateRefresh(body.GetErrorMessage());
            }

            // Unlike the refresh path, both tokens come from the response. ExpiresIn 3600 at 10:00
            // local time gives an expiry of 11:00.
            return new TokensDataHolder
            {
                AccessToken = body.AccessToken,
                RefreshToken = body.RefreshToken,
                Expiry = DateTime.Now.AddSeconds(body.ExpiresIn)
            };
        }
    }
}
