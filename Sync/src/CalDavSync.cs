/*
 * Creates and refreshes the per-calendar synchronization options that tie calendars on a CalDAV
 * server to Outlook folders. UpdateCalendarsSettings is the entry point: it checks the settings,
 * may ask for a password, and fetches calendars through GetCalendars, which retries once after an
 * auth failure and then marks each calendar as shared or own by its owner. For each calendar whose
 * id parses as a Guid, it either creates a folder and fresh options or reconciles the stored
 * options with the folder that still exists. The options dictionary, keyed by that Guid, is
 * changed in place. Afterwards, folders of entries flagged Inactive are deleted, and shared
 * calendars are added to one Outlook navigation group.
 */
using AuthManager;
using CalDavSynchronizer.Contracts;
using CalDavSynchronizer.DataAccess;
using CalDavSynchronizer.Implementation;
using CalDavSynchronizer.Scheduling;
using CalDavSynchronizer.Utilities;
using Configuration;
using GraphQL;
using log4net;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Office.Interop.Outlook;
using NLog;
using Sync.Extensions;
using Sync.FolderModule;
using Sync.UIService;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows.Forms;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;
using Button = System.Windows.Forms.Button;
using Exception = System.Exception;

namespace Sync
{
    public class CalDavSync
    {
        private readonly IUIService _uiService;
        private readonly IFolderManager _calendarFolderManager;
        private readonly ILog _logger;
        /// <summary>
        /// Name of the Outlook navigation group that shared calendar folders are added to; error
        /// messages also quote it.
        /// </summary>
        private readonly string _sharedCalendarsFolderName = "Общие календари";
        private readonly string _privateCalendarsFolderName = "Мои календари";
        /// <summary>
        /// Number of attempts GetCalendars makes when the server rejects authentication: with 2,
        /// the first failure gets one retry and the second is rethrown.
        /// </summary>
        private readonly int _badAuthTriesMax = 2;

        /// <summary>
        /// Errors are written both here and to the injected logger; only this logger's entry
        /// carries the exception message.
        /// </summary>
        private static readonly Logger LoggerWm = NLog.LogManager.GetCurrentClassLogger();

        public CalDavSync
            (
                IUIService uiService,
                IFolderManager folderManager,
                ILog logger
            )
            
        {
            _uiService = uiService;
            _calendarFolderManager = folderManager;
            _logger = logger;
        }

        /// <summary>
        /// Returns the server's calendars sorted by Order, each rebuilt with owner properties that
        /// say whose calendar it is and whether it is shared.
        /// </summary>
        private async Task<IReadOnlyList<CalendarData>> GetCalendars(Settings settings)
        {
            // A stored password selects basic auth and the WebDavHttpClientBased adapter; without
            // one, an access token and the VkwsAdapter are used, matching the options built later.
            var useBasicAuth = !string.IsNullOrEmpty(settings.Password);

            var serverUri = new Uri(settings.CalDavAddress);

            List<CalendarData> cals = new List<CalendarData>();

            // Trace: a 401 on the first try sets badAuthTries to 1, which is below 2, so the loop
            // runs again; a second 401 makes it 2 and the exception is rethrown; success reaches
            // the break.
            int badAuthTries = 0;
            while (badAuthTries < _badAuthTriesMax)
            {
                try
                {
                    // The token is fetched inside the loop so that a retry after
                    // InvalidateAccessToken gets a new one.
                    string passwordOrToken =
                            useBasicAuth
                                ? settings.Password
                                : await new AuthServiceVM().GetAccessToken();
                    
                    var webDavClient = SynchronizerFactory.CreateWebDavClient(
                        settings.Email,
                        passwordOrToken.ToSecureString(),
                        settings.CalDavAddress,
                        TimeSpan.FromDays(5),
                        useBasicAuth ? ServerAdapterType.WebDavHttpClientBased : ServerAdapterType.VkwsAdapter,
                        false,
                        false,
                        useBasicAuth,
                        null,
                        false,
                        false
                    );

                    var dataAccess = new CalDavDataAccess(serverUri, webDavClient);

                    var resources = await dataAccess.GetUserResourcesIncludingCalendarProxies(true);
                    // This order matters later: the first own calendar in it becomes the one
                    // mapped to the default folder.
                    cals = resources.CalendarResources.OrderBy(a => a.Order).ToList();
                }
                catch (Exception ex) when
                        (ex.Message.Contains("401") 
                        || ex.Message.Contains("403"))
                {
                    // Only failures whose message contains a 401 or 403 status are retried; any
                    // other exception leaves the method at once. The token is dropped only in
                    // token mode; with basic auth the retry reuses the same password.
                    if (!useBasicAuth) new AuthServiceVM().InvalidateAccessToken();
                    if (++badAuthTries >= _badAuthTriesMax) throw;
                    continue;
                }
                break;
            }

            int calendarIndex = 0;

            // Second pass: each calendar costs one owner lookup. If the URI ends in '/', the split
            // yields an empty last element, so the second-to-last element is the final path
            // segment, used as the calendar id.
            while (calendarIndex < cals.Count)
            {
                var cal = cals[calendarIndex];
                var segments = cal.Uri.ToString().Split('/');

                var owner = await new CalendarService(new AuthServiceVM()).GetCalendarOwner(segments[segments.Length - 2]);

                // A calendar counts as shared when its owner's email differs from the configured
                // email, ignoring case.
                var ownerProps = new CalendarOwnerProperties(
                    owner.Email,
                    !owner.Email.Equals(settings.Email, StringComparison.InvariantCultureIgnoreCase)
                );

                // The entry is replaced with a copy that keeps every field but the owner
                // properties.
                cals[calendarIndex] = new CalendarData(
                    cal.Uri,
                    cal.Name,
                    cal.Color,
                    cal.Privileges,
                    cal.Order,
                    ownerProps
                );

                calendarIndex++;
            }

            return cals;
        }

        /// <summary>
        /// Gives the Outlook folder for a calendar not yet in the options: the default folder for
        /// the main calendar, or a new folder the user names. The proposed name is "Name (owner
        /// email)" for shared calendars and just the name for own ones. Any failure is logged and
        /// shown, and null is returned.
        /// </summary>
        private MAPIFolder GetUserCalendarFolder(CalendarData calendar, 
                                                 bool isMain, 
                                                 out string calendarName)
        {
            calendarName = calendar.Name + " (" + calendar.OwnerProperties.CalendarOwnerEmail + ")";
            try
            {
                if (!calendar.OwnerProperties.IsSharedCalendar)
                {
                    calendarName = calendar.Name;
                }

                if (isMain)
                {
                    // "\\Default" is stored as the folder name; ModifyCalendarOptions and
                    // DeleteCalendarFolders recognize it as the default folder.
                    calendarName = "\\Default";
                    return _calendarFolderManager.GetDefaultFolder();
                }

                //удаление точек из имени календаря
                calendarName = ReplaceDotsWithUnderscores(calendarName);

                // The user may edit the proposal, so the result is sanitized again.
                calendarName = _uiService.ShowRenameForm(calendarName);

                //удаление точек из имени календаря
                calendarName = ReplaceDotsWithUnderscores(calendarName);

                // The user is asked again until no folder has that name, and each new answer gets
                // the same dot replacement.
                while (_calendarFolderManager.TryGetFolder(calendarName, out _))
                {
                    MessageBox.Show("Папка с наименованием " + calendarName + " уже существует. Пожалуйста, укажите другое наименование календаря."
                                    , "Ошибка создания папки"
                                    , MessageBoxButtons.OK
                                    , MessageBoxIcon.Warning);

                    calendarName = _uiService.ShowRenameForm(calendarName);
                    calendarName = ReplaceDotsWithUnderscores(calendarName);
                }

                return _calendarFolderManager.CreateFolder(calendarName);
            }
            catch (Exception ex)
            {
                string errorMessage = "При создании папки " + calendarName + " произошла ошибка";

                // Control falls through to return null, so CreateNewCalendarOptions returns null
                // and the calendar gets no entry in this run.
                _logger.Error(errorMessage);
                LoggerWm.Error(errorMessage + ":\r\n" + ex.Message);
                _uiService.ShowErrorMessageDialog(errorMessage);
            }

            return null;
        }

        /// <summary>
        /// For example, "Team.Cal" becomes "Team_Cal"; null and empty strings are returned
        /// unchanged.
        /// </summary>
        private static string ReplaceDotsWithUnderscores(string name)
        {
            return (string.IsNullOrEmpty(name) == false) ? name.Replace('.', '_') : name;
        }

        /// <summary>
        /// Fills the prepared options with the chosen name, the calendar id and the folder's entry
        /// and store ids. It returns null only when no folder was obtained; a later error is shown,
        /// but the options are still returned.
        /// </summary>
        private Options CreateNewCalendarOptions(Options calendarOptions, 
                                                 Guid calendarId,
                                                 CalendarData calendar, 
                                                 bool isMain, 
                                                 NavigationGroup shareGroup)
        {
            MAPIFolder newFolder = GetUserCalendarFolder(calendar, isMain, out var calendarName);

            if (newFolder is null) return null;

            try
            {
                calendarOptions.Name = calendarName;
                calendarOptions.Id = calendarId;
                calendarOptions.OutlookFolderAccountName = calendarName;
                calendarOptions.OutlookFolderEntryId = newFolder.EntryID;
                calendarOptions.OutlookFolderStoreId = newFolder.StoreID;

                try
                {
                    // Failing to add to the group is reported on its own, so the filled options
                    // are kept.
                    if (calendar.OwnerProperties.IsSharedCalendar) shareGroup.NavigationFolders.Add(newFolder);
                }
                catch (Exception ex)
                {
                    string errorMessage = "Не удалось переместить календарь \"" + calendarName + "\" в группу \"" + _sharedCalendarsFolderName + "\"";

                    _logger.Error(errorMessage);
                    LoggerWm.Error(errorMessage + ":\r\n" + ex.Message);
                    _uiService.ShowErrorMessageDialog(errorMessage);
                }
            }
            catch (Exception ex)
            {
                string errorMessage = "При добавлении календаря " + calendarName + " произошла ошибка";
                _logger.Error(errorMessage);
                LoggerWm.Error(errorMessage + ":\r\n" + ex.Message);
                _uiService.ShowErrorMessageDialog(errorMessage);
            }

            return calendarOptions;
        }

        /// <summary>
        /// Reuses the stored name and id, and points the options at the current folder, making it
        /// again if it has gone. It returns null when the folder can't be made again, so the caller
        /// keeps the stored options.
        /// </summary>
        private Options ModifyCalendarOptions(Options oldOptions, 
                                              Options newOptions, 
                                              bool isSharedCalendar, 
                                              NavigationGroup shareGroup)
        {
            // The stored name picks the lookup: the "\\Default" marker means the default folder;
            // otherwise the stored entry id is used.
            var folderName = oldOptions.OutlookFolderAccountName;
            
            MAPIFolder folder = 
                folderName == "\\Default" 
                    ? _calendarFolderManager.GetDefaultFolder() 
                    : _calendarFolderManager.GetFolderById(oldOptions.OutlookFolderEntryId);

            if (folder is null)
            {
                try
                {
                    // If the folder is gone, it is found or created by the stored name, and the
                    // stored options get its new ids.
                    folder = _calendarFolderManager.GetOrCreateFolder(folderName);

                    oldOptions.OutlookFolderEntryId = folder.EntryID;
                    oldOptions.OutlookFolderStoreId = folder.StoreID;
                }
                catch (Exception ex)
                {
                    string errorMessage = "При создании папки " + folderName + " произошла ошибка";

                    _logger.Error(errorMessage);
                    LoggerWm.Error(errorMessage + ":\r\n" + ex.Message);
                }
            }

            // Null makes the caller keep the stored entry unchanged.
            if (folder is null) return null;

            try
            {
                // The folder is added only when absent, so repeated runs do not add it to the
                // group again.
                if (folder != null
                    && isSharedCalendar 
                    && !shareGroup.NavigationFolders.Contains(folder))
                {
                    shareGroup.NavigationFolders.Add(folder);
                }
            }
            catch (Exception ex)
            {
                string errorMessage = "Не удалось переместить календарь \"" + folderName + "\" в группу \"" + _sharedCalendarsFolderName + "\"";

                _logger.Error(errorMessage);
                LoggerWm.Error(errorMessage + ":\r\n" + ex.Message);
            }

            // Server-derived settings come from newOptions; name, id and account name come from
            // the stored entry, so a name the user chose is kept.
            newOptions.Name = oldOptions.Name;
            newOptions.Id = oldOptions.Id;
            newOptions.OutlookFolderAccountName = oldOptions.OutlookFolderAccountName;
            newOptions.OutlookFolderEntryId = folder.EntryID;
            newOptions.OutlookFolderStoreId = folder.StoreID;

            return newOptions;
        }

        /// <summary>
        /// Deletes the Outlook folders of entries flagged Inactive, skipping the default folder.
        /// Each entry has its own try, so one failure does not stop the rest; failures are logged
        /// at Info level. Entries are left in the dictionary.
        /// </summary>
        private void DeleteCalendarFolders(Dictionary<Guid, Options> options)
        {
            foreach (KeyValuePair<Guid, Options> pair in options)
            {
                // The marker is the value logged if reading the entry fails before its name is
                // known.
                var name = "\\Default";

                try
                {
                    var calendarOptions = pair.Value;
                    name = calendarOptions.Name;

                    if (calendarOptions.Inactive && name != "\\Default")
                        _calendarFolderManager.DeleteFolder(calendarOptions.OutlookFolderEntryId);
                }
                catch (Exception ex)
                {
                    _logger.Info($"Не удалось удалить папку календаря \"{name}\"\r\n {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Brings the options dictionary in line with the server: a new entry for each unseen
        /// calendar id and a refreshed entry for each known one. A missing CalDAV address throws,
        /// and a failed calendar fetch is logged and rethrown.
        /// </summary>
        public async Task UpdateCalendarsSettings(Settings settings, 
                                                  Dictionary<Guid, Options> options, 
                                                  GeneralOptions generalOptions)
        {
            LoggerWm.Info("Начало синхронизации папок календарей");

            if (string.IsNullOrEmpty(settings.CalDavAddress))
                throw new Exception("В настройках не задан адрес CalDAV сервера VK WorkSpace");
            // On-prem without a password, the user is asked for one. If the dialog gives none, the
            // whole update is skipped.
            if (String.IsNullOrEmpty(settings.Password) 
                && settings.SolutionType == SolutionType.OnPrem)
            {
                RequestPassword(settings);
                if (String.IsNullOrEmpty(settings.Password)) return;
            }
                

            IReadOnlyList<CalendarData> calendarResources = new List<CalendarData>();
            try
            {
                calendarResources = await GetCalendars(settings);
            }
            catch (Exception ex)
            {
                _logger.Info($"Не удалось загрузить календари\r\n {ex.Message}");
                throw;
            }

            // Recomputed because RequestPassword may have just set the password; one token is
            // fetched and shared by every calendar's options in this run.
            var useBasicAuth = !String.IsNullOrEmpty(settings.Password);
            var passwordOrToken = 
                    useBasicAuth 
                        ? settings.Password 
                        :  await new AuthServiceVM().GetAccessToken();

            // The group is fetched or created once per run, even when no calendar is shared.
            NavigationGroup shareGroup = _calendarFolderManager.GetOrCreateFolderGroup(_sharedCalendarsFolderName);

            // The main calendar is used only for ids not yet in the options; a known id keeps its
            // stored folder.
            var privateCalendar = calendarResources?.FirstOrDefault(a => a.OwnerProperties.IsSharedCalendar == false);

            foreach (CalendarData calendar in calendarResources)
            {
                // Shared calendars map every reminder and merge both ways; own calendars map only
                // upcoming reminders and take server changes into Outlook only.
                ReminderMapping reminderMapping =
                    calendar.OwnerProperties.IsSharedCalendar
                        ? ReminderMapping.@true
                        : ReminderMapping.JustUpcoming;

                Options outlookOptions = new Options
                {
                    CalenderUrl = calendar.Uri.ToString(),
                    EmailAddress = settings.Email,
                    IgnoreSynchronizationTimeRange = !settings.UseSyncPeriod,
                    DaysToSynchronizeInThePast = settings.PeriodSyncInPast,
                    DaysToSynchronizeInTheFuture = settings.PeriodSyncInFuture,
                    ServerAdapterType = useBasicAuth ? ServerAdapterType.WebDavHttpClientBased : ServerAdapterType.VkwsAdapter,
                    ConflictResolution = ConflictResolution.Automatic,
                    PreemptiveAuthentication = useBasicAuth,
                    ForceBasicAuthentication = useBasicAuth,
                    Password = passwordOrToken.ToSecureString(),
                    SynchronizationIntervalInMinutes = settings.CalendarSyncRate,
                    UserName = settings.Email,
                    SynchronizationMode =
                        calendar.OwnerProperties.IsSharedCalendar 
                        ? SynchronizationMode.MergeInBothDirections 
                        : SynchronizationMode.MergeServerIntoOutlook,
                    EnableChangeTriggeredSynchronization = true,
                    IsChunkedSynchronizationEnabled = true,
                    MappingConfiguration = new EventMappingConfiguration
                    {
                        MapReminder = reminderMapping,
                        MapAttendees = true,
                        MapBody = true,
                        ScheduleAgentClient = false,
                        OrganizerAsDelegate = calendar.OwnerProperties.IsSharedCalendar,
                        UseGlobalAppointmentID = false,
                        CleanupDuplicateEvents = true
                    },
                };

                // Calendars whose id segment is not a Guid are skipped and get no entry.
                var segments = calendar.Uri.ToString().Split('/');
                if (Guid.TryParse(segments[segments.Length - 2], out var calendarId))
                {
                    if (!options.ContainsKey(calendarId))
                    {
                        outlookOptions = CreateNewCalendarOptions(outlookOptions,
                                                                  calendarId,
                                                                  calendar, 
                                                                  calendar == privateCalendar, 
                                                                  shareGroup);
                    }
                    else
                    {
                        outlookOptions = ModifyCalendarOptions(options[calendarId], 
                                                               outlookOptions,
                                                               calendar.OwnerProperties.IsSharedCalendar, 
                                                               shareGroup);
                    }

                    // Null leaves any existing entry as it was.
                    if (outlookOptions != null)
                    {
                        options[calendarId] = outlookOptions;
                    }
                }
            }

            // Deletion runs only when the server returned at least one calendar.
            if (calendarResources.Count > 0)
            {
                DeleteCalendarFolders(options);
            }
            LoggerWm.Info("Завершение синхронизации папок календарей");
        }

        /// <summary>
        /// Shows the password dialog and, on OK, stores the entered password and saves the
        /// settings. The caller ignores the returned result and checks the password instead.
        /// </summary>
        private DialogResult RequestPassword(Settings settings)
        {
            DialogData dialogData =
                _uiService.ShowCalDavPasswordDialog(settings.Email, settings.Password);

            if (dialogData.ResultStatus == DialogResult.OK)
            {
                settings.Password = dialogData.ResultData;
                SettingsProvider.SaveWithoutEventEmit(settings);
            }
            return dialogData.ResultStatus;
        }
    }
}
