/*
 * Tests how the sync code turns server calendars and address books into local folders and options
 * entries, running against the shared fixture. Each pass fills or updates an options dictionary
 * keyed by the GUID form of the server uid. The test then checks the folders through the
 * navigation pane. DialogsDouble stands in for every dialog: it counts password prompts, answers
 * Cancel, and fails the test on any error dialog. Other tests cover renaming of dotted folders and
 * the plain connection check against a right, wrong or silent server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using DialogResult = System.Windows.Forms.DialogResult;
using CalDavSynchronizer.Contracts;
using Configuration;
using log4net;
using Microsoft.Office.Interop.Outlook;
using Sync;
using Sync.UIService;
using Xunit;

namespace WmTests
{
    [Collection("workspace")]
    public class FolderSyncTests
    {
        private const string Anna = "anna@example.test";
        private static readonly ILog Log = LogManager.GetLogger(typeof(FolderSyncTests));
        private readonly WorkspaceFixture _server;
        /// <summary>
        /// xunit builds a new class instance per test, so each test gets its own application object
        /// and dialog double.
        /// </summary>
        private readonly Application _outlook = new Application("folders");
        private readonly DialogsDouble _dialogs = new DialogsDouble();

        public FolderSyncTests(WorkspaceFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Navigation flattens one navigation module into (group name, folder) pairs, group by
        /// group.
        /// </summary>
        internal static List<(string Group, MAPIFolder Folder)> Navigation(Application outlook, OlNavigationModuleType type)
        {
            var module = outlook.ActiveExplorer().NavigationPane.Modules.GetNavigationModule(type);
            return module.NavigationGroups.Cast<NavigationGroup>()
                .SelectMany(g => g.NavigationFolders.Cast<NavigationFolder>().Select(f => (g.Name, f.Folder))).ToList();
        }

        /// <summary>
        /// Each call runs one calendar sync pass, which adds to and updates the given options
        /// dictionary in place.
        /// </summary>
        private Task SyncCalendars(Settings settings, Dictionary<Guid, Options> options)
            => new CalDavSync(_dialogs, new CalendarFolderManager(_outlook, Log), Log).UpdateCalendarsSettings(settings, options, new GeneralOptions());

        [Fact]
        public async Task CalendarsBecomeFoldersKeyedByGuidAndStaySoOnTheNextRun()
        {
            var settings = _server.UseProfile(Anna);
            var options = new Dictionary<Guid, Options>();
            await SyncCalendars(settings, options);

            // The uids of server calendars 0, 1 and 2 become the keys. Calendar 0 maps to the
            // default calendar folder, calendar 1 to a new own folder, and calendar 2 to a shared
            // one.
            var own = options[Guid.Parse(_server.Uid("calendars", 0))];
            var second = options[Guid.Parse(_server.Uid("calendars", 1))];
            var shared = options[Guid.Parse(_server.Uid("calendars", 2))];
            Assert.Equal(3, options.Count);
            Assert.Equal("\\Default", own.Name);
            Assert.Equal(_outlook.Session.GetDefaultFolder(OlDefaultFolders.olFolderCalendar).EntryID, own.OutlookFolderEntryId);
            Assert.Equal("Проект v_2", second.Name);
            Assert.Equal(ServerAdapterType.VkwsAdapter, second.ServerAdapterType);
            // With no password in the profile, the own calendar uses VkwsAdapter and does not
            // force basic authentication.
            Assert.False(second.ForceBasicAuthentication);
            var navigation = Navigation(_outlook, OlNavigationModuleType.olModuleCalendar);
            Assert.Contains(navigation, n => n.Group == "Мои календари" && n.Folder.Name == "Проект v_2" && n.Folder.EntryID == second.OutlookFolderEntryId);
            // The shared folder's name carries the owner's address with its dot replaced by an
            // underscore.
            Assert.Contains(navigation, n => n.Group == "Общие календари" && n.Folder.Name == "Отпуска (boris@example_test)" && n.Folder.EntryID == shared.OutlookFolderEntryId);

            // An extra folder plus an options entry under a new GUID is a calendar the server does
            // not have. Every entry is marked inactive before the second pass.
            var gone = _outlook.Session.GetDefaultFolder(OlDefaultFolders.olFolderCalendar).Folders.Add("Удалённый", OlDefaultFolders.olFolderCalendar);
            options[Guid.NewGuid()] = new Options { Name = "Удалённый", OutlookFolderEntryId = gone.EntryID };
            var entryIds = options.Values.Select(o => o.OutlookFolderEntryId).ToList();
            foreach (var option in options.Values) option.Inactive = true;
            await SyncCalendars(settings, options);

            // Take(3) picks the server calendars because the extra entry was added last. They keep
            // their folders and are active again, the extra folder leaves navigation, and no
            // password was asked.
            Assert.Equal(entryIds.Take(3), options.Values.Take(3).Select(o => o.OutlookFolderEntryId));
            Assert.All(options.Values.Take(3), o => Assert.False(o.Inactive));
            navigation = Navigation(_outlook, OlNavigationModuleType.olModuleCalendar);
            Assert.DoesNotContain(navigation, n => n.Folder.EntryID == gone.EntryID);
            Assert.Equal(3, navigation.Count);
            Assert.Equal(0, _dialogs.PasswordRequests);
        }

        [Fact]
        public async Task PasswordSelectsBasicAuthentication()
        {
            var settings = _server.UseProfile(Anna, SolutionType.Saas, "anna-pass");
            var options = new Dictionary<Guid, Options>();
            await SyncCalendars(settings, options);
            Assert.Equal(3, options.Count);
            // A Saas profile with a password makes every calendar force basic authentication with
            // the WebDavHttpClientBased adapter.
            Assert.All(options.Values, o => Assert.True(o.ForceBasicAuthentication));
            Assert.All(options.Values, o => Assert.Equal(ServerAdapterType.WebDavHttpClientBased, o.ServerAdapterType));
        }

        [Fact]
        public async Task OnPremWithoutPasswordAsksAndChangesNothingWithoutAnAnswer()
        {
            var settings = _server.UseProfile(Anna, SolutionType.OnPrem);
            var options = new Dictionary<Guid, Options>();
            await SyncCalendars(settings, options);
            // With an on-prem profile and no password, the pass asks once. The double answers
            // Cancel, and no options are created.
            Assert.Equal(1, _dialogs.PasswordRequests);
            Assert.Empty(options);

            settings.CalDavAddress = "";
            // An empty CalDAV address makes the pass throw. ThrowsAsync requires exactly
            // Exception, not a subclass.
            await Assert.ThrowsAsync<Exception>(() => SyncCalendars(settings, options));
        }

        [Fact]
        public async Task AddressBooksBecomeContactFoldersInTheirGroup()
        {
            var settings = _server.UseProfile(Anna);
            var options = new Dictionary<Guid, Options>();
            await new CardDavSync(new ContactsFolderManager(_outlook, Log), Log).UpdateContactSettings(settings, options, new GeneralOptions());

            var navigation = Navigation(_outlook, OlNavigationModuleType.olModuleContacts);
            foreach (var index in new[] { 0, 1 })
            {
                var profile = options[Guid.Parse(_server.Uid("addressBooks", index))];
                // Each address book must appear in the address book group, linked to its options
                // entry and named as in the fixture data.
                Assert.Contains(navigation, n => n.Group == "Адресные книги" && n.Folder.EntryID == profile.OutlookFolderEntryId
                                                 && n.Folder.Name == (string)_server.Data["addressBooks"][index]["name"]);
            }
            Assert.Equal(2, options.Count);
        }

        [Fact]
        public void CalendarFolderManagerRenamesDottedFoldersWhenCreated()
        {
            var dotted = _outlook.Session.GetDefaultFolder(OlDefaultFolders.olFolderCalendar).Folders.Add("План.2027", OlDefaultFolders.olFolderCalendar);
            // Just constructing the manager renames the existing "План.2027" calendar folder to
            // "План_2027".
            new CalendarFolderManager(_outlook, Log);
            Assert.Equal("План_2027", dotted.Name);
        }

        [Fact]
        public async Task CheckConnectionNeedsTheRightPasswordAndAServerThatAnswers()
        {
            Assert.True(await SyncModule.CheckConnection(Anna, _server.Url + "/", "anna-pass", true));
            Assert.False(await SyncModule.CheckConnection(Anna, _server.Url + "/", "wrong", true));

            // Port 0 lets the system choose a free port. The listener accepts connections but
            // never answers, so the check must end on its own within 30 s and report false.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                var check = SyncModule.CheckConnection(Anna, $"http://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}/", "anna-pass", true);
                Assert.Same(check, await Task.WhenAny(check, Task.Delay(TimeSpan.FromSeconds(30))));
                Assert.False(await check);
            }
            finally
            {
                silent.Stop();
            }
        }

        /// <summary>
        /// Error dialogs throw, so any error shown fails the test. Exception dialogs answer Cancel,
        /// renames keep the name, and progress bars are not supported.
        /// </summary>
        internal class DialogsDouble : IUIService
        {
            public int PasswordRequests;

            public void ShowErrorMessageDialog(string message) => throw new Xunit.Sdk.XunitException(message);

            public string ShowRenameForm(string name) => name;

            public DialogResult ShowCardDavExceptionDialog(System.Exception exception) => DialogResult.Cancel;

            public DialogResult ShowCalDavExceptionDialog(System.Exception exception) => DialogResult.Cancel;

            public IProgressBar CreateProgressBar() => throw new NotSupportedException();

            public DialogData ShowCalDavPasswordDialog(string email, string password)
            {
                // The count lets tests assert how often a password was asked. The answer is always
                // Cancel with an empty password.
                PasswordRequests++;
                return new DialogData(DialogResult.Cancel, "");
            }
        }
    }
}
