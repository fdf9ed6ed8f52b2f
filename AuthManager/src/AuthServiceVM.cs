/*
 * Builds an AuthServiceConfig from the saved settings and keeps one static AuthService. The first
 * instance creates it with a registry-backed token service, and each later instance reconfigures
 * it. The lock makes the create-or-reset choice atomic when instances are built on several
 * threads. Token calls use the mail read at construction, so an instance keeps its user even if
 * the settings change later.
 */
using System;
using AuthManager.Credentials.TokenService;
using AuthManager.Credentials.TokenStore;
using Configuration;

namespace AuthManager
{
    /// <summary>
    /// Binds the configured user to one AuthService shared by all instances, so one sign-in serves
    /// them all. Each instance reads the saved settings and hands them on through ResetConfig.
    /// </summary>
    public class AuthServiceVM : IAuthServiceVM
    {
        private static readonly object Locker = new object();
        private static AuthService _sharedService;
        private readonly string _userMail;

        public AuthServiceVM()
        {
            var settings = SettingsProvider.Load();
            _userMail = settings.Email;
            var config = CreateConfig(settings);
            lock (Locker)
            {
                if (_sharedService == null)
                    _sharedService = new AuthService(config, new AuthTokenService(new RegistryTokenStore()));
                else
                    _sharedService.ResetConfig(config);
            }
        }

        /// <summary>
        /// Reads _sharedService outside the lock. Any instance's constructor has set it before this
        /// can be called.
        /// </summary>
        public System.Threading.Tasks.Task<string> GetAccessToken() => _sharedService.GetAccessToken(_userMail);

        public void InvalidateAccessToken() => _sharedService.InvalidateAccessToken(_userMail);

        private static AuthServiceConfig CreateConfig(Settings settings)
        {
            // The on-prem solution type picks its own client id. The waiting time in minutes
            // becomes milliseconds, e.g. 2 gives 120000. SSO is used only when it is enabled and
            // TemporaryUseO2Auth is off.
            return new AuthServiceConfig
            {
                UrlTokenO2 = settings.OAuthServer,
                UrlLoginO2 = settings.OAuthBrowserPage,
                UrlSSO = settings.SsoAuthServer,
                ClientId = settings.SolutionType == SolutionType.OnPrem ? settings.SsoClientIdOnPrem : settings.SsoClientId,
                ClientSecret = settings.SsoClientSecret,
                Scopes = settings.OAuthScopes,
                LocalCallBackPort = settings.CallbackServerPort,
                CallbackServerWaitingMs = (int)TimeSpan.FromMinutes(settings.CallbackServerWaitingMin).TotalMilliseconds,
                TimeoutSec = settings.AuthTimeout,
                RetryAttempts = settings.TokenRequestRetryCount,
                UseSso = settings.UseSso && !settings.TemporaryUseO2Auth,
                OAuth2InfoCallbackFunc = () => new AuthO2Form()
            };
        }
    }
}
