
/*
 * Defines the configuration contract as read-write properties: deployment kind, sign-in
 * credentials and SSO client data, mail hosts and proxy ports, OAuth endpoints and callback
 * server, timeouts and retry count, sync addresses and periods, and logging options. Settings
 * supplies defaults for these members, and SettingsProvider stores almost all of them in the
 * registry by property name.
 */
namespace Configuration
{
    public interface ISettings
    {
        SolutionType SolutionType { get; set; }

        bool UseSso { get; set; }

        string UserName { get; set; }

        string Email { get; set; }

        /// <summary>
        /// Held here as plain text; only the registry copy written by SettingsProvider is protected
        /// with Passwords.Encode.
        /// </summary>
        string Password { get; set; }

        string ImapHost { get; set; }

        int ImapPort { get; set; }

        string SmtpHost { get; set; }

        int SmtpPort { get; set; }

        bool CustomSmtpCredentials { get; set; }

        string SmtpPassword { get; set; }

        int ImapProxyPort { get; set; }

        int SmtpProxyPort { get; set; }

        string SsoClientId { get; set; }

        string SsoClientIdOnPrem { get; set; }

        string SsoClientSecret { get; set; }

        string OAuthScopes { get; set; }

        int CallbackServerPort { get; set; }

        int CallbackServerWaitingMin { get; set; }

        string OAuthBrowserPage { get; set; }

        string SsoAuthServer { get; set; }

        string OAuthServer { get; set; }

        int OutlookTimeout { get; set; }

        int EmailTimeout { get; set; }

        int AuthTimeout { get; set; }

        int TokenRequestRetryCount { get; set; }

        string CardDavAddress { get; set; }

        string CalDavAddress { get; set; }

        string GraphQlAddress { get; set; }

        string WebDavAddress { get; set; }

        int CalendarSyncRate { get; set; }

        int ContactsSyncRate { get; set; }

        bool UseSyncPeriod { get; set; }

        int PeriodSyncInPast { get; set; }

        int PeriodSyncInFuture { get; set; }

        bool DisablePlanerAdvisor { get; set; }

        string LogFilesDirectory { get; set; }

        int LogPeriod { get; set; }

        LogLevel LogLevel { get; set; }

        /// <summary>
        /// SettingsProvider keeps this value only in memory and never writes it to the registry.
        /// </summary>
        bool TemporaryUseO2Auth { get; set; }
    }
}
