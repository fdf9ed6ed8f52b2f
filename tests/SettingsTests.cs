/*
 * Tests SettingsProvider, which keeps each profile under its own registry key chosen by Init. Each
 * test uses a fresh GUID-based profile name so that no stored values leak in.
 * SettingsEventArgsCount subscribes to SaveSettingsEvent only for one save and counts how often it
 * fires.
 */
using System;
using Configuration;
using Microsoft.Win32;
using Xunit;

namespace WmTests
{
    public class SettingsTests
    {
        [Fact]
        public void SaveThenLoadGivesBackValuesWithEncryptedPasswords()
        {
            var profile = "settings-" + Guid.NewGuid();
            SettingsProvider.Init(profile);
            var saved = new Settings
            {
                SolutionType = SolutionType.Saas, UseSso = false, Email = "anna@example.test",
                Password = "secret", SmtpPassword = "smtp-secret", CalendarSyncRate = 7, LogLevel = LogLevel.Warn
            };
            SettingsEventArgsCount(() => SettingsProvider.Save(saved), 1);

            // The passwords are stored as byte arrays, not as the plain strings, yet Load gives
            // back the original text.
            using (var key = Registry.CurrentUser.OpenSubKey($@"Software\GALDELIX WorkSpace Outlook Plugin\{profile}"))
            {
                Assert.IsType<byte[]>(key.GetValue(nameof(Settings.Password)));
                Assert.IsType<byte[]>(key.GetValue(nameof(Settings.SmtpPassword)));
            }
            var loaded = SettingsProvider.Load();
            Assert.True(SettingsProvider.IsSettingsExists());
            Assert.Equal(SolutionType.Saas, loaded.SolutionType);
            Assert.False(loaded.UseSso);
            Assert.Equal(LogLevel.Warn, loaded.LogLevel);
            Assert.Equal("anna@example.test", loaded.Email);
            Assert.Equal("secret", loaded.Password);
            Assert.Equal("smtp-secret", loaded.SmtpPassword);
            Assert.Equal(7, loaded.CalendarSyncRate);
        }

        [Fact]
        public void ProfileWithoutKeyGivesDefaultsAndSaveWithoutEventEmitsNothing()
        {
            // A profile with no key loads the defaults: the default OAuth server, SSO on and an
            // empty password.
            SettingsProvider.Init("absent-" + Guid.NewGuid());
            Assert.False(SettingsProvider.IsSettingsExists());
            var loaded = SettingsProvider.Load();
            Assert.Equal(Settings.Default.OAuthServer, loaded.OAuthServer);
            Assert.True(loaded.UseSso);
            Assert.Equal(string.Empty, loaded.Password);

            // SaveWithoutEventEmit creates the key but raises no event.
            SettingsEventArgsCount(() => SettingsProvider.SaveWithoutEventEmit(loaded), 0);
            Assert.True(SettingsProvider.IsSettingsExists());
        }

        /// <summary>
        /// The handler is removed in finally, so a throwing save cannot leave it attached to the
        /// static event.
        /// </summary>
        private static void SettingsEventArgsCount(Action save, int expected)
        {
            int count = 0;
            EventHandler<SaveSettingsEventArgs> handler = (s, e) => count++;
            SettingsProvider.SaveSettingsEvent += handler;
            try { save(); }
            finally { SettingsProvider.SaveSettingsEvent -= handler; }
            Assert.Equal(expected, count);
        }
    }
}
