/*
 * Lists the user's CardDAV address books and writes a sync profile for each one's Outlook contacts
 * folder into the caller's dictionary. A saved password means basic authentication. Without one,
 * an access token from the shared AuthService is used with the VkwsAdapter server adapter. The
 * same secret serves the listing request and is stored in every profile. Folders of profiles
 * flagged Inactive are deleted only after a non-empty listing, and a failed deletion is logged
 * without stopping the rest.
 */
using AuthManager;
using CalDavSynchronizer.Contracts;
using CalDavSynchronizer.DataAccess;
using CalDavSynchronizer.Scheduling;
using CalDavSynchronizer.Utilities;
using Configuration;
using log4net;
using Sync.FolderModule;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Sync
{
    /// <summary>
    /// The contacts twin of CalDavSync: each address book of the user becomes a contacts folder in
    /// one navigation group, synced one way, from the server into Outlook.
    /// </summary>
    public class CardDavSync
    {
        private readonly IFolderManager _contactsFolderManager;
        private readonly ILog _logger;
        private readonly string _addressBooksGroupName = "Адресные книги";

        private static readonly NLog.Logger LoggerWm = NLog.LogManager.GetCurrentClassLogger();

        public CardDavSync(IFolderManager folderManager, ILog logger)
        {
            _contactsFolderManager = folderManager;
            _logger = logger;
        }

        /// <summary>
        /// Keys each address book's profile by the GUID in its URL. Profiles left inactive belong to
        /// books gone from the server, and their folders are deleted.
        /// </summary>
        public async Task UpdateContactSettings(Settings settings,
                                                Dictionary<Guid, Options> options,
                                                GeneralOptions generalOptions)
        {
            LoggerWm.Info("Начало синхронизации папок контактов");

            // Checked first, since the Uri constructor below throws on an empty or null address.
            if (string.IsNullOrEmpty(settings.CardDavAddress))
                throw new Exception("В настройках не задан адрес CardDAV сервера GALDELIX WorkSpace");

            // Only a non-empty password selects basic auth. Otherwise the token call may start a
            // sign-in through AuthService.
            var useBasicAuth = !string.IsNullOrEmpty(settings.Password);
            var passwordOrToken = useBasicAuth ? settings.Password : await new AuthServiceVM().GetAccessToken();
            var serverAdapterType = useBasicAuth ? ServerAdapterType.WebDavHttpClientBased : ServerAdapterType.VkwsAdapter;

            var webDavClient = SynchronizerFactory.CreateWebDavClient(settings.Email, passwordOrToken.ToSecureString(),
                settings.CardDavAddress, TimeSpan.FromDays(5), serverAdapterType, false, useBasicAuth, useBasicAuth,
                null, false, false);
            var addressBooks = await new CardDavDataAccess(new Uri(settings.CardDavAddress), webDavClient).GetUserAddressBooks(true);

            foreach (var addressBook in addressBooks)
            {
                // For a URI ending in a slash, e.g. ".../<guid>/", splitting leaves an empty last
                // segment, so the next-to-last one is the GUID. Books without a GUID there are
                // skipped.
                var segments = addressBook.Uri.ToString().Split('/');
                if (!Guid.TryParse(segments[segments.Length - 2], out var addressBookId))
                    continue;

                // Fetched before the profile is built, so the folder's EntryID and StoreID can tie
                // the profile to Outlook.
                var folder = _contactsFolderManager.GetOrCreateFolder(addressBook.Name, _addressBooksGroupName);
                // Indexing replaces any profile with the same ID, so a later run refreshes a
                // book's profile instead of adding a second one.
                options[addressBookId] = new Options
                {
                    Name = addressBook.Name,
                    Id = addressBookId,
                    CalenderUrl = addressBook.Uri.ToString(),
                    EmailAddress = settings.Email,
                    UserName = settings.Email,
                    Password = passwordOrToken.ToSecureString(),
                    ServerAdapterType = serverAdapterType,
                    PreemptiveAuthentication = useBasicAuth,
                    ForceBasicAuthentication = useBasicAuth,
                    ConflictResolution = ConflictResolution.Automatic,
                    SynchronizationMode = SynchronizationMode.MergeServerIntoOutlook,
                    SynchronizationIntervalInMinutes = settings.ContactsSyncRate,
                    EnableChangeTriggeredSynchronization = true,
                    OutlookFolderAccountName = addressBook.Name,
                    OutlookFolderEntryId = folder.EntryID,
                    OutlookFolderStoreId = folder.StoreID
                };
            }

            // As with calendars, an empty answer leaves existing folders alone.
            if (addressBooks.Count > 0)
            {
                // Checks every profile in the dictionary, not only the ones written above.
                foreach (var inactive in options.Values.Where(o => o.Inactive))
                {
                    try
                    {
                        _contactsFolderManager.DeleteFolder(inactive.OutlookFolderEntryId);
                    }
                    catch (Exception ex)
                    {
                        _logger.Info($"Не удалось удалить папку контактов \"{inactive.Name}\"\r\n {ex.Message}");
                    }
                }
            }
            LoggerWm.Info("Завершение синхронизации папок контактов");
        }
    }
}
