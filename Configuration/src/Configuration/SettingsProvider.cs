/*
 * Persists Settings under a per-profile key in the current user's registry hive and raises a
 * notification when they are saved. Init must run first, because it builds the key path that every
 * other member opens. Load reads each value by property name through GetValueOf and falls back to
 * Settings.Default. SaveToRegistry writes the values back under the same names, with passwords
 * encrypted by Passwords.Encode so the byte-array branch of GetValueOf decodes them on load.
 * TemporaryUseO2Auth bypasses the registry and round-trips through a static field. Save differs
 * from SaveWithoutEventEmit only in raising SaveSettingsEvent afterwards.
 */
using Microsoft.Win32;
using System;

namespace Configuration
{
    /// <summary>
    /// Carries the instance passed to Save to each SaveSettingsEvent subscriber; the reference
    /// itself is passed, not a copy.
    /// </summary>
    public class SaveSettingsEventArgs : EventArgs
    {
        public SaveSettingsEventArgs(Settings settings)
        {
            Settings = settings;
        }
        public Settings Settings { get; }
    }
    public static class SettingsProvider
    {
        /// <summary>
        /// Relative path under HKEY_CURRENT_USER; it stays null until Init runs, and registry calls
        /// on a null path throw.
        /// </summary>
        private static string _valueNameOptionsRegistryKey;
        /// <summary>
        /// Static event raised with a null sender, since no instance exists; handlers stay attached
        /// for the process lifetime unless removed.
        /// </summary>
        public static event EventHandler<SaveSettingsEventArgs> SaveSettingsEvent;

        /// <summary>
        /// Process-lifetime copy of TemporaryUseO2Auth: SaveToRegistry sets it and each loaded
        /// Settings copies it. It is back to false after a restart, since nothing persists it.
        /// </summary>
        private static bool _temporaryUseO2Auth = false;

        /// <summary>
        /// Opens the key read-only just to test for it and disposes the handle at once; an existing
        /// but empty key still counts as present.
        /// </summary>
        public static bool IsSettingsExists()
        {
            using (var optionsKey = Registry.CurrentUser.OpenSubKey(_valueNameOptionsRegistryKey))
            {
                return optionsKey != null;
            }
        }

        /// <summary>
        /// Each profile name maps to its own subkey, so calling Init again with another name
        /// switches every later load and save to that profile's values.
        /// </summary>
        public static void Init(string profileName)
        {
            _valueNameOptionsRegistryKey = $@"Software\GALDELIX WorkSpace Outlook Plugin\{profileName}";
        }

        /// <summary>
        /// Builds a new Settings on every call, so callers get independent instances whose edits
        /// are not shared until saved.
        /// </summary>
        public static Settings Load()
        {
            // A missing key yields plain defaults and no key is created; only a save creates it.
            if (!IsSettingsExists())
            {
                return new Settings();
            }

            // The key is disposed once the object initializer has read all values.
            using (var optionsKey = OpenOptionsKey())
            {
                // Each value falls back to Settings.Default when its name is absent, so a key that
                // lacks some names still loads, with those values at their defaults.
                return new Settings
                {
                    SolutionType = optionsKey.GetValueOf(nameof(Settings.SolutionType), Settings.Default.SolutionType),
                    UserName = optionsKey.GetValueOf(nameof(Settings.UserName), Settings.Default.UserName),
                    UseSso = optionsKey.GetValueOf(nameof(Settings.UseSso), Settings.Default.UseSso),
                    Email = optionsKey.GetValueOf(nameof(Settings.Email), Settings.Default.Email),
                    Password = optionsKey.GetValueOf(nameof(Settings.Password), Settings.Default.Password),
                    ImapHost = optionsKey.GetValueOf(nameof(Settings.ImapHost), Settings.Default.ImapHost),
                    ImapPort = optionsKey.GetValueOf(nameof(Settings.ImapPort), Settings.Default.ImapPort),
                    SmtpHost = optionsKey.GetValueOf(nameof(Settings.SmtpHost), Settings.Default.SmtpHost),
                    SmtpPort = optionsKey.GetValueOf(nameof(Settings.SmtpPort), Settings.Default.SmtpPort),
                    CustomSmtpCredentials = optionsKey.GetValueOf(nameof(Settings.CustomSmtpCredentials), Settings.Default.CustomSmtpCredentials),
                    SmtpPassword = optionsKey.GetValueOf(nameof(Settings.SmtpPassword), Settings.Default.SmtpPassword),
                    ImapProxyPort = optionsKey.GetValueOf(nameof(Settings.ImapProxyPort), Settings.Default.ImapProxyPort),
                    SmtpProxyPort = optionsKey.GetValueOf(nameof(Settings.SmtpProxyPort), Settings.Default.SmtpProxyPort),
                    SsoClientId = optionsKey.GetValueOf(nameof(Settings.SsoClientId), Settings.Default.SsoClientId),
                    SsoClientIdOnPrem = optionsKey.GetValueOf(nameof(Settings.SsoClientIdOnPrem), Settings.Default.SsoClientIdOnPrem),
                    SsoClientSecret = optionsKey.GetValueOf(nameof(Settings.SsoClientSecret), Settings.Default.SsoClientSecret),
                    OAuthScopes = optionsKey.GetValueOf(nameof(Settings.OAuthScopes), Settings.Default.OAuthScopes),
                    CallbackServerPort = optionsKey.GetValueOf(nameof(Settings.CallbackServerPort), Settings.Default.CallbackServerPort),
                    CallbackServerWaitingMin = optionsKey.GetValueOf(nameof(Settings.CallbackServerWaitingMin), Settings.Default.CallbackServerWaitingMin),
                    OAuthBrowserPage = optionsKey.GetValueOf(nameof(Settings.OAuthBrowserPage), Settings.Default.OAuthBrowserPage),
                    SsoAuthServer = optionsKey.GetValueOf(nameof(Settings.SsoAuthServer), Settings.Default.SsoAuthServer),
                    OAuthServer = optionsKey.GetValueOf(nameof(Settings.OAuthServer), Settings.Default.OAuthServer),
                    OutlookTimeout = optionsKey.GetValueOf(nameof(Settings.OutlookTimeout), Settings.Default.OutlookTimeout),
                    EmailTimeout = optionsKey.GetValueOf(nameof(Settings.EmailTimeout), Settings.Default.EmailTimeout),
                    AuthTimeout = optionsKey.GetValueOf(nameof(Settings.AuthTimeout), Settings.Default.AuthTimeout),
                    TokenRequestRetryCount = optionsKey.GetValueOf(nameof(Settings.TokenRequestRetryCount), Settings.Default.TokenRequestRetryCount),
                    WebDavAddress = optionsKey.GetValueOf(nameof(Settings.WebDavAddress), Settings.Default.WebDavAddress),
                    CardDavAddress = optionsKey.GetValueOf(nameof(Settings.CardDavAddress), Settings.Default.CardDavAddress),
                    GraphQlAddress = optionsKey.GetValueOf(nameof(Settings.GraphQlAddress), Settings.Default.GraphQlAddress),
                    CalDavAddress = optionsKey.GetValueOf(nameof(Settings.CalDavAddress), Settings.Default.CalDavAddress),
                    CalendarSyncRate = optionsKey.GetValueOf(nameof(Settings.CalendarSyncRate), Settings.Default.CalendarSyncRate),
                    ContactsSyncRate = optionsKey.GetValueOf(nameof(Settings.ContactsSyncRate), Settings.Default.ContactsSyncRate),
                    UseSyncPeriod = optionsKey.GetValueOf(nameof(Settings.UseSyncPeriod), Settings.Default.UseSyncPeriod),
                    PeriodSyncInPast = optionsKey.GetValueOf(nameof(Settings.PeriodSyncInPast), Settings.Default.PeriodSyncInPast),
                    PeriodSyncInFuture = optionsKey.GetValueOf(nameof(Settings.PeriodSyncInFuture), Settings.Default.PeriodSyncInFuture),
                    DisablePlanerAdvisor = optionsKey.GetValueOf(nameof(Settings.DisablePlanerAdvisor), Settings.Default.DisablePlanerAdvisor),
                    LogFilesDirectory = optionsKey.GetValueOf(nameof(Settings.LogFilesDirectory), Settings.Default.LogFilesDirectory),
                    LogPeriod = optionsKey.GetValueOf(nameof(Settings.LogPeriod), Settings.Default.LogPeriod),
                    LogLevel = optionsKey.GetValueOf(nameof(Settings.LogLevel), Settings.Default.LogLevel),
                    TemporaryUseO2Auth = _temporaryUseO2Auth
                };
            }
        }

        /// <summary>
        /// Writes each persisted value under its property name. Ints become DWORDs, while bools and
        /// enums go through SetValue's ToString conversion to text such as True or Saas, which is
        /// the text GetValueOf parses back.
        /// </summary>
        private static void SaveToRegistry(Settings settings)
        {
            // Creates the key on the first save if it does not exist yet.
            using (var optionsKey = OpenOptionsKey())
            {
                optionsKey.SetValue(nameof(Settings.SolutionType), settings.SolutionType);
                optionsKey.SetValue(nameof(Settings.UseSso), settings.UseSso);
                optionsKey.SetValue(nameof(Settings.UserName), settings.UserName);
                optionsKey.SetValue(nameof(Settings.Email), settings.Email);
                // Stored as a protected byte array, so the registry holds no plain text of it. An
                // empty password is still encoded, and loading it gives back the empty default.
                // The password must not be null, because encoding a null string throws.
                optionsKey.SetValue(nameof(Settings.Password), Passwords.Encode(settings.Password));
                optionsKey.SetValue(nameof(Settings.ImapHost), settings.ImapHost);
                optionsKey.SetValue(nameof(Settings.ImapPort), settings.ImapPort);
                optionsKey.SetValue(nameof(Settings.SmtpHost), settings.SmtpHost);
                optionsKey.SetValue(nameof(Settings.SmtpPort), settings.SmtpPort);
                optionsKey.SetValue(nameof(Settings.CustomSmtpCredentials), settings.CustomSmtpCredentials);
                optionsKey.SetValue(nameof(Settings.SmtpPassword), Passwords.Encode(settings.SmtpPassword));
                optionsKey.SetValue(nameof(Settings.ImapProxyPort), settings.ImapProxyPort);
                optionsKey.SetValue(nameof(Settings.SmtpProxyPort), settings.SmtpProxyPort);
                optionsKey.SetValue(nameof(Settings.SsoClientId), settings.SsoClientId);
                optionsKey.SetValue(nameof(Settings.SsoClientIdOnPrem), settings.SsoClientIdOnPrem);
                optionsKey.SetValue(nameof(Settings.SsoClientSecret), settings.SsoClientSecret);
                optionsKey.SetValue(nameof(Settings.OAuthScopes), settings.OAuthScopes);
                optionsKey.SetValue(nameof(Settings.CallbackServerPort), settings.CallbackServerPort);
                optionsKey.SetValue(nameof(Settings.CallbackServerWaitingMin), settings.CallbackServerWaitingMin);
                optionsKey.SetValue(nameof(Settings.OAuthBrowserPage), settings.OAuthBrowserPage);
                optionsKey.SetValue(nameof(Settings.SsoAuthServer), settings.SsoAuthServer);
                optionsKey.SetValue(nameof(Settings.OAuthServer), settings.OAuthServer);
                optionsKey.SetValue(nameof(Settings.OutlookTimeout), settings.OutlookTimeout);
                optionsKey.SetValue(nameof(Settings.EmailTimeout), settings.EmailTimeout);
                optionsKey.SetValue(nameof(Settings.AuthTimeout), settings.AuthTimeout);
                optionsKey.SetValue(nameof(Settings.TokenRequestRetryCount), settings.TokenRequestRetryCount);
                optionsKey.SetValue(nameof(Settings.WebDavAddress), settings.WebDavAddress);
                optionsKey.SetValue(nameof(Settings.CardDavAddress), settings.CardDavAddress);
                optionsKey.SetValue(nameof(Settings.CalDavAddress), settings.CalDavAddress);
                optionsKey.SetValue(nameof(Settings.GraphQlAddress), settings.GraphQlAddress);
                optionsKey.SetValue(nameof(Settings.CalendarSyncRate), settings.CalendarSyncRate);
                optionsKey.SetValue(nameof(Settings.ContactsSyncRate), settings.ContactsSyncRate);
                optionsKey.SetValue(nameof(Settings.UseSyncPeriod), settings.UseSyncPeriod);
                optionsKey.SetValue(nameof(Settings.PeriodSyncInPast), settings.PeriodSyncInPast);
                optionsKey.SetValue(nameof(Settings.PeriodSyncInFuture), settings.PeriodSyncInFuture);
                optionsKey.SetValue(nameof(Settings.DisablePlanerAdvisor), settings.DisablePlanerAdvisor);
                optionsKey.SetValue(nameof(Settings.LogFilesDirectory), settings.LogFilesDirectory);
                optionsKey.SetValue(nameof(Settings.LogPeriod), settings.LogPeriod);
                optionsKey.SetValue(nameof(Settings.LogLevel), settings.LogLevel);
            }
            // Assigned only after the registry write, so if a write throws, the in-memory flag
            // keeps its old value.
            _temporaryUseO2Auth = settings.TemporaryUseO2Auth;
        }

        /// <summary>
        /// Listeners are notified only after the registry write completes; an exception from the
        /// write skips the event.
        /// </summary>
        public static void Save(Settings settings)
        {
            SaveToRegistry(settings);
            // Handlers run synchronously on the caller's thread. An exception from one propagates
            // out of Save after the data is already stored.
            OnSaveSettingsEvent(new SaveSettingsEventArgs(settings));
        }

        /// <summary>
        /// Same persistence as Save, for callers that must store values without triggering
        /// SaveSettingsEvent handlers.
        /// </summary>
        public static void SaveWithoutEventEmit(Settings settings)
        {
            SaveToRegistry(settings);
        }

        /// <summary>
        /// The null-conditional call skips raising when no handler is subscribed.
        /// </summary>
        private static void OnSaveSettingsEvent(SaveSettingsEventArgs e)
            => SaveSettingsEvent?.Invoke(null, e);

        /// <summary>
        /// Returns a writable handle that the caller must dispose. OpenSubKey returns null for a
        /// missing key, and CreateSubKey then creates it, including any missing parent keys.
        /// </summary>
        private static RegistryKey OpenOptionsKey()
        {
            return Registry.CurrentUser.OpenSubKey(_valueNameOptionsRegistryKey, true) ??
                   Registry.CurrentUser.CreateSubKey(_valueNameOptionsRegistryKey);
        }

    }
}
