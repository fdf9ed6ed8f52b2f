
/*
 * Holds one set of configuration values, each initialised to its default, so a fresh instance is a
 * complete configuration. SettingsProvider returns such an instance when nothing is stored. It
 * reads the shared Default instance for each value missing from the registry.
 */
namespace Configuration
{
    public class Settings : ISettings
    {
        public SolutionType SolutionType { get; set; }

        public bool UseSso { get; set; } = true;

        public string UserName { get; set; } = string.Empty;

        public string Email { get; set; } = string.Empty;

        public string Password { get; set; } = string.Empty;

        public string ImapHost { get; set; } = string.Empty;

        /// <summary>
        /// 993 and 465 are the standard ports for IMAP and SMTP over implicit TLS.
        /// </summary>
        public int ImapPort { get; set; } = 993;

        public string SmtpHost { get; set; } = string.Empty;

        public int SmtpPort { get; set; } = 465;

        public bool CustomSmtpCredentials { get; set; }

        public string SmtpPassword { get; set; } = string.Empty;

        /// <summary>
        /// Each proxy default is the matching mail port plus 10000: 993 + 10000 = 11993 and 465 +
        /// 10000 = 11465.
        /// </summary>
        public int ImapProxyPort { get; set; } = 11993;

        public int SmtpProxyPort { get; set; } = 11465;

        public string SsoClientIdOnPrem { get; set; } = "clauth";

        public string SsoClientId { get; set; } = "clauth";

        public string SsoClientSecret { get; set; } = string.Empty;

        /// <summary>
        /// Space-separated scope list, the form OAuth uses for its scope parameter.
        /// </summary>
        public string OAuthScopes { get; set; } = "userinfo mail.imap mail.smtp calendar.freebusy.read calendar.calendars.read webdav.cloud.api carddav.api caldav.api";

        public int CallbackServerPort { get; set; } = 9876;

        public int CallbackServerWaitingMin { get; set; } = 3;

        public string OAuthBrowserPage { get; set; } = "https://oauth.mail.ru/login";

        public string SsoAuthServer { get; set; } = string.Empty;

        public string OAuthServer { get; set; } = "https://auth.corp.example/token";

        public int OutlookTimeout { get; set; } = 60;

        public int EmailTimeout { get; set; } = 60;

        public int AuthTimeout { get; set; } = 30;

        public int TokenRequestRetryCount { get; set; } = 3;

        public string CardDavAddress { get; set; } = string.Empty;

        public string CalDavAddress { get; set; } = string.Empty;

        public string GraphQlAddress { get; set; } = string.Empty;

        public string WebDavAddress { get; set; } = string.Empty;

        public int CalendarSyncRate { get; set; } = 1;

        public int ContactsSyncRate { get; set; } = 720;

        public bool UseSyncPeriod { get; set; } = true;

        public int PeriodSyncInPast { get; set; } = 100;

        public int PeriodSyncInFuture { get; set; } = 100;

        public bool DisablePlanerAdvisor { get; set; } = true;

        /// <summary>
        /// The %Temp% token stays unexpanded in this string.
        /// </summary>
        public string LogFilesDirectory { get; set; } = @"%Temp%\VKWS\logs";

        public int LogPeriod { get; set; } = 30;

        public LogLevel LogLevel { get; set; } = LogLevel.Info;

        public bool TemporaryUseO2Auth { get; set; }

        /// <summary>
        /// Fallback source for SettingsProvider.Load. Because its properties are settable, changing
        /// them changes what Load returns for absent registry values.
        /// </summary>
        public static readonly Settings Default = new Settings();
    }
}
