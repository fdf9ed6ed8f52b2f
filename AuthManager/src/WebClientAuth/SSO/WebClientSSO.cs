/*
 * Asks an SSO service for a token for one email address. The constructor fixes the request as a
 * JSON POST, and GetToken serializes the email, awaits the base SendRequest and parses the reply,
 * turning any parse failure into an AuthException.
 */
using AuthManager.Exceptions;
using AuthManager.Sections.Entity;
using NLog;
using Newtonsoft.Json;
using System;
using System.Security.Cryptography;
using System.Threading.Tasks;


namespace AuthManager.WebClientAuth.SSO
{
    class WebClientSSO : WebClientAuthBase
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        public WebClientSSO(string url, int timeoutSec, int retryAttempts)
            : base(url, @"POST", timeoutSec, retryAttempts)
        {
            HeaderContentType = @"application/json";
        }

        public async Task<SSOResponseBody> GetToken(string userMail)
        {
            // The check skips building the interpolated message when debug logging is off.
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($@"Запрос получения токена по SSO для {userMail}.");
            }
            var requestContent = JsonConvert.SerializeObject(new SSORequestBody() { Email = userMail });
            var responseStr = await SendRequest(requestContent);
            if (Logger.IsDebugEnabled)
            {
                Logger.Debug($@"Ответ получен.");
            }
            try
            {
                return JsonConvert.DeserializeObject<SSOResponseBody>(responseStr);

            }
            catch (Exception e)
            {
                // The raw response text is kept so a malformed reply can be inspected.
                throw AuthException.CreateJsonError(e.Message, responseStr);
            }
        }
    }
}
