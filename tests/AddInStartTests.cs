/*
 * Starts the add-in once for the whole class through the StartedAddIn fixture, then checks four
 * things against the workspace server: the profiles the startup sync stores, a settings save
 * reaching a profile, the change block on synced contacts, and a manual sync's progress window.
 * xUnit builds the test class anew for each test, so its constructor calls EnsureStarted every
 * time. The Outlook field makes each call after the first return at once.
 */
using System;
using System.Linq;
using System.Reflection;
using ProgressBar = System.Windows.Forms.ProgressBar;
using CalDavSynchronizer;
using CalDavSynchronizer.Contracts;
using Configuration;
using Microsoft.Office.Interop.Outlook;
using Sync;
using Xunit;
using Form = System.Windows.Forms.Form;

namespace WmTests
{
    /// <summary>
    /// Plays the host: SyncModule.Start with the Outlook stand-in, as Outlook calls it, for the user
    /// with one own calendar and one address book; the test thread's message loop is pumped.
    /// </summary>
    public sealed class StartedAddIn : IDisposable
    {
        public Application Outlook;

        public void EnsureStarted(WorkspaceFixture server)
        {
            if (Outlook != null) return;
            // The Guid suffix gives each run a profile name of its own.
            var profile = "vera-" + Guid.NewGuid();
            var settings = server.UseProfile("vera@example.test", profile: profile);
            settings.CalendarSyncRate = 600;
            SettingsProvider.SaveWithoutEventEmit(settings);
            Outlook = new Application(profile);
            SyncModule.Start(Outlook);
            // Two profiles are awaited: the default calendar and the address book that the first
            // test looks for. The startup progress window must also be closed.
            MessagePump.Until(() => Profiles().Length == 2 && !ProgressWindowOpen());
        }

        public Options[] Profiles()
        {
            var container = typeof(SyncModule).GetProperty("ComponentContainer", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) as ComponentContainer;
            // A null property, or one of another type, gives an empty array, so the wait in
            // EnsureStarted just goes on polling.
            return container?.OptionsData.Load() ?? new Options[0];
        }

        public bool ProgressWindowOpen() => System.Windows.Forms.Application.OpenForms.Cast<Form>().Any(f => f.GetType().Name == "ProgressForm");

        public void Dispose()
        {
            if (Outlook == null) return;
            // Nulling the static event field drops every handler attached to it during this run.
            typeof(SettingsProvider).GetField("SaveSettingsEvent", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            CalDavSynchronizer.Scheduling.SynchronizerFactory.AuthService = null;
            UiThread.Run(() => Outlook.RaiseQuit());
        }
    }

    [Collection("workspace")]
    public class AddInStartTests : IClassFixture<StartedAddIn>
    {
        private readonly StartedAddIn _addIn;

        public AddInStartTests(WorkspaceFixture server, StartedAddIn addIn)
        {
            _addIn = addIn;
            UiThread.Run(() => addIn.EnsureStarted(server));
            // Runs before each test, with the profile of the started add-in.
            SettingsProvider.Init(addIn.Outlook.Session.CurrentProfileName);
        }

        private MAPIFolder AddressBookFolder
            => FolderSyncTests.Navigation(_addIn.Outlook, OlNavigationModuleType.olModuleContacts).Single(n => n.Group == "Адресные книги").Folder;

        [Fact]
        public void StartupSyncStoresTheProfilesAndClosesItsProgressWindow()
        {
            UiThread.Run(() =>
            {
                var profiles = _addIn.Profiles();
                Assert.Contains(profiles, p => p.Name == "\\Default"
                    && p.OutlookFolderEntryId == _addIn.Outlook.Session.GetDefaultFolder(OlDefaultFolders.olFolderCalendar).EntryID);
                Assert.Contains(profiles, p => p.Name == "Контакты" && p.OutlookFolderEntryId == AddressBookFolder.EntryID);
                Assert.All(profiles, p => Assert.False(p.Inactive));
                Assert.False(_addIn.ProgressWindowOpen());
            });
        }

        [Fact]
        public void SavedSettingsStartAProfileSyncWithTheNewValues()
        {
            UiThread.Run(() =>
            {
                var settings = SettingsProvider.Load();
                settings.UseSyncPeriod = false;
                SettingsProvider.Save(settings);
                // Turning UseSyncPeriod off should show up as IgnoreSynchronizationTimeRange on
                // the stored default calendar profile, and the pump runs until it does.
                MessagePump.Until(() => _addIn.Profiles().Single(p => p.Name == "\\Default").IgnoreSynchronizationTimeRange);
            });
        }

        [Fact]
        public void ContactsOfSyncedFoldersAreBlockedForChanges()
        {
            // The stub's ContactItem takes its folder, so one contact is made in the synced
            // address book and one in the default contacts folder.
            Assert.True(SyncModule.IsContactBlockedForChanges(new ContactItem(AddressBookFolder)));
            Assert.False(SyncModule.IsContactBlockedForChanges(new ContactItem(_addIn.Outlook.Session.GetDefaultFolder(OlDefaultFolders.olFolderContacts))));
        }

        [Fact]
        public void SynchronizeNowTakesItsProgressTo100AndClosesItsWindow()
        {
            UiThread.Run(() =>
            {
                int closedAt = -1;
                var sync = SyncModule.SynchronizeNow();
                // Single expects exactly one progress window to be open right after SynchronizeNow
                // returns.
                var window = System.Windows.Forms.Application.OpenForms.Cast<Form>().Single(f => f.GetType().Name == "ProgressForm");
                // closedAt stays -1 until the window closes, then holds the progress bar's value
                // at that moment; the bar must be the form's first control.
                window.FormClosed += (sender, e) => closedAt = ((ProgressBar)window.Controls[0]).Value;
                MessagePump.Until(() => sync.IsCompleted && closedAt >= 0);
                Assert.Equal(100, closedAt);
            });
        }
    }
}
