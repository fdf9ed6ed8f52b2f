/*
 * Holds the endpoints, client credentials, timing values and login choice that AuthService hands
 * to its renewal and login classes.
 */
using System;

namespace AuthManager
{
    public class AuthServiceConfig
    {
        public string UrlTokenO2 { get; set; }

        public string UrlLoginO2 { get; set; }

        public string UrlSSO { get; set; }

        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public string Scopes { get; set; }

        public int LocalCallBackPort { get; set; }

        public int CallbackServerWaitingMs { get; set; }

        public int TimeoutSec { get; set; }

        public int RetryAttempts { get; set; }

        /// <summary>
        /// True signs in through SSO by mail, false through the browser.
        /// </summary>
        public bool UseSso { get; set; }

        /// <summary>
        /// A factory rather than a window, so each sign-in can get a new form.
        /// </summary>
        public Func<IAuthO2UI> OAuth2InfoCallbackFunc { get; set; }
    }
}
