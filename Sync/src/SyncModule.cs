/*
 * Static entry point of the Outlook add-in that links the CalDav/CardDav component container to
 * Outlook folders. Start wires up the folder managers, synchronizers and event handlers and arms a
 * one-second timer. Its first tick builds the container, starts the scheduler, runs a manual sync
 * and launches a background loop that resynchronizes profiles forever. SynchronizeProfiles turns
 * user settings into synchronizer profiles: it marks every loaded profile inactive, passes the
 * profile dictionary to the calendar and then the contact synchronizer, and saves the result
 * through the container. A semaphore serializes profile syncs, and State and ProgressBarState turn
 * away calls that arrive while a run is in progress.
 */
using CalDavSynchronizer;
using CalDavSynchronizer.Contracts;
using CalDavSynchronizer.Scheduling;
using CalDavSynchronizer.Ui;
using CalDavSynchronizer.Utilities;
using log4net;
using Microsoft.Office.Interop.Outlook;
using Sync.FolderModule;
using Sync.States;
using Sync.UIService;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Sync
{
    public class SyncModule
    {
        private static readonly NLog.Logger LoggerWm = NLog.LogManager.GetCurrentClassLogger();

        private static log4net.ILog s_logger = LogManager.GetLogger(typeof(SyncModule));

        /// <summary>
        /// Lets one profile sync run at a time; SynchronizeProfiles waits on it and releases it in
        /// its finally block.
        /// </summary>
        private static readonly SemaphoreSlim _syncLocker = new SemaphoreSlim(1, 1);

        private static Explorers _explorers;
        private static System.Windows.Forms.Timer _startupTimer;
        private static Microsoft.Office.Interop.Outlook.Application Application;

        private static CalDavSync _calDavSynchronizer;
        private static CardDavSync _cardDavSynchronizer;

        private static IFolderManager _calendarFolderManager;
        private static IFolderManager _contactsFolderManager;
        private static IOutlookAccountPasswordProvider _outlookProvider;
        private static IUIService _uiService;

        /// <summary>
        /// Holds a ComponentContainer once startup succeeds, or a LoadErrorComponentContainer if
        /// startup failed. The helpers cast it and treat anything else, including null, as having
        /// no container.
        /// </summary>
        private static IComponentContainer ComponentContainer { get; set; }

        /// <summary>
        /// Timeout in seconds for the WebDAV client built by CheckConnection.
        /// </summary>
        public const int CLIENT_TIMEOUT = 5;

        /// <summary>
        /// Set to SyncFolders while a profile sync runs, so that SynchronizeProfiles can turn away
        /// calls that arrive during one.
        /// </summary>
        public static SyncStates State { get; private set; }
        /// <summary>
        /// Stops SynchronizeNow from starting a second manual run while the progress bar of the
        /// first is still open.
        /// </summary>
        private static SyncStates ProgressBarState { get; set; }

        #region methods
        /// <summary>
        /// The add-in's start, called by the host: builds the sync components for the session's
        /// profile, subscribes the handlers and starts the start-up timer, whose tick creates the
        /// component container.
        /// </summary>
        public static void Start(Microsoft.Office.Interop.Outlook.Application application)
        {
            Application = application;
            // Settings are initialized first, for the current Outlook profile, before the
            // synchronizers built below exist.
            Configuration.SettingsProvider.Init(application.Session.CurrentProfileName);

            _uiService = new WinFormsUIService();
            // Building the calendar manager renames dotted calendar folders immediately, during
            // its constructor.
            _calendarFolderManager = new CalendarFolderManager(application, s_logger);
            _contactsFolderManager = new ContactsFolderManager(application, s_logger);
            _calDavSynchronizer = new CalDavSync(_uiService, _calendarFolderManager, s_logger);
            _cardDavSynchronizer = new CardDavSync(_contactsFolderManager, s_logger);
            SynchronizerFactory.AuthService = new SynchronizeAuthService();

            _explorers = application.Explorers;
            _explorers.NewExplorer += Explorers_NewExplorer;
            ((ApplicationEvents_11_Event)application).Quit += ThisAddIn_Quit;
            Configuration.SettingsProvider.SaveSettingsEvent += SettingsProvider_SaveSettingsEvent;

            // Container creation is deferred to a WinForms timer tick, which runs on the message
            // loop after Start has returned.
            _startupTimer = new System.Windows.Forms.Timer { Interval = 1000 };
            _startupTimer.Tick += StartupTimer_Tick;
            _startupTimer.Enabled = true;
        }

        public static event EventHandler SynchronizationFailedWhileReportsFormWasNotVisible;

        public static event EventHandler<SchedulerStatusEventArgs> StatusChanged;

        /// <summary>
        /// Every settings save triggers a profile sync with the settings that were just saved.
        /// </summary>
        private static async void SettingsProvider_SaveSettingsEvent(object sender, Configuration.SaveSettingsEventArgs e)
        {
            await SynchronizeProfiles(e.Settings);
        }

        private static async Task SynchronizeProfiles(Configuration.Settings settings)
        {
            // Returns at once when no settings exist or a profile sync is already marked as
            // running. A caller that gets past this check before State is set still waits on the
            // semaphore.
            if (!Configuration.SettingsProvider.IsSettingsExists() || State == SyncStates.SyncFolders) return;

            try
            {
                LoggerWm.Info("Запуск синхронизации профилей календарей и контактов.");
                await _syncLocker.WaitAsync();
                State = SyncStates.SyncFolders;

                Options[] optionsToDelete = LoadOptions();

                GeneralOptions oldGeneralOptions = LoadGeneralOptions();

                // Every existing profile starts out inactive. The updates below receive these same
                // objects through the dictionary, so any profile they leave untouched is saved
                // inactive.
                foreach (Options option in optionsToDelete)
                {
                    option.Inactive = true;
                }

                // Keyed by profile Id; ToDictionary throws if two loaded profiles share an Id.
                var options = optionsToDelete.ToDictionary(a => a.Id, a => a);

                // Debug logging is on for the Trace and Debug levels only. It is skipped when no
                // general options could be loaded.
                if (oldGeneralOptions != null)
                    oldGeneralOptions.EnableDebugLog = settings.LogLevel == Configuration.LogLevel.Trace || settings.LogLevel == Configuration.LogLevel.Debug;

                // Calendars are updated before contacts, and both work on the same dictionary and
                // the same general options.
                await UpdateCalendarFolders(settings, options, oldGeneralOptions);

                await UpdateContactFolders(settings, options, oldGeneralOptions);

                // Saves every profile in the dictionary, including those still marked inactive.
                await SaveSettings(options.Select(a => a.Value).ToArray(), oldGeneralOptions);

                LoggerWm.Info("Завершение синхронизации профилей календарей и контактов.");
            }
            finally
            {
                // Runs even when a step throws, so a failed sync does not block the ones that
                // follow.
                State = SyncStates.Idle;
                _syncLocker.Release();
            }
        }

        /// <summary>
        /// Retries the calendar update for as long as the error dialog returns OK. Any other answer
        /// gives up, and SynchronizeProfiles goes on with contacts and saving.
        /// </summary>
        private static async Task UpdateCalendarFolders(Configuration.Settings settings, Dictionary<Guid, Options> options, GeneralOptions generalOptions)
        {
            while (true)
            {
                try
                {
                    await _calDavSynchronizer.UpdateCalendarsSettings(settings, options, generalOptions);
                    break;
                }
                catch (System.Exception e)
                {
                    if (_uiService.ShowCalDavExceptionDialog(e) != DialogResult.OK)
                        break;
                }
            }
        }

        private static async Task UpdateContactFolders(Configuration.Settings settings, Dictionary<Guid, Options> options, GeneralOptions generalOptions)
        {
            // A contacts sync rate of zero turns contact syncing off, and the profiles stay as the
            // calendar step left them.
            if (settings.ContactsSyncRate == 0)
            {
                return;
            }

            // Same retry loop as for calendars, using the CardDav error dialog.
            while (true)
            {
                try
                {
                    await _cardDavSynchronizer.UpdateContactSettings(settings, options, generalOptions);
                    break;
                }
                catch (System.Exception e)
                {
                    if (_uiService.ShowCardDavExceptionDialog(e) != DialogResult.OK)
                        break;
                }
            }
        }

        /// <summary>
        /// Запуск синхронизации в ручном режиме.
        /// </summary>
        /// <returns></returns>
        public static async Task SynchronizeNow()
        {
            // A call made while a manual run is in progress returns at once and does nothing.
            if (ProgressBarState != SyncStates.SyncFolders)
            {
                ProgressBarState = SyncStates.SyncFolders;
                var progressBar = _uiService.CreateProgressBar();
                try
                {
                    LoggerWm.Info("Запуск синхронизации в ручном режиме.");
                    progressBar.SetProgressValue(0);
                    // The first half of the bar covers the profile sync and the second half covers
                    // the container's own sync.
                    await SynchronizeProfiles(Configuration.SettingsProvider.Load());
                    progressBar.SetProgressValue(50);
                    CalDavSynchronizer.ComponentContainer.EnsureSynchronizationContext();
                    var progress = new Progress<float>();
                    // Maps the container's progress fraction onto 50–100; for example, 0.4 gives
                    // 50 + (int)(0.4 * 50) = 70.
                    progress.ProgressChanged += (obj, value)
                        => progressBar.SetProgressValue(50 + (int)(value * 50));
                    // When there is no real container, for example before startup or after a load
                    // error, this step completes immediately.
                    await ((ComponentContainer as ComponentContainer)?.SynchronizeNow(progress) ?? Task.CompletedTask);
                    progressBar.SetProgressValue(100);
                    LoggerWm.Info("Завершение синхронизации в ручном режиме.");
                }
                catch (System.Exception ex)
                {
                    // Failures are logged and shown to the user, and the finally block still
                    // closes the bar and clears the guard.
                    LoggerWm.Error(ex);
                    ExceptionHandler.Instance.DisplayException(ex, s_logger);
                }
                finally
                {
                    progressBar.Close();
                    ProgressBarState = SyncStates.Idle;
                }
            }
        }

        /// <summary>
        /// Sends a PROPFIND for all properties to the address, with a 5-second timeout. It returns
        /// true only if the request completes; any exception, including one from an invalid URI,
        /// gives false. useBasicAuth selects the generic CalDav adapter, and without it the Google
        /// adapter is used.
        /// </summary>
        public static async Task<bool> CheckConnection(string email, string webDavAddress, string passwordOrToken, bool useBasicAuth = false)
        {
            try
            {
                await SynchronizerFactory.CreateWebDavClient(
                   email,
                   SecureStringUtility.ToSecureString(passwordOrToken),
                    webDavAddress,
                    TimeSpan.FromSeconds(CLIENT_TIMEOUT),
                    useBasicAuth ? ServerAdapterType.GenericCalDavWithContacts : ServerAdapterType.GoogleWithContacts,
                    false,
                   false,
                   useBasicAuth,
                   null,
                   false,
                   false
                   )
                   .ExecuteWebDavRequestAndReadResponse(new Uri(webDavAddress), "PROPFIND", 0, null, null,
                   "application/xml", "<?xml version=\"1.0\" encoding=\"utf-8\" ?> <propfind xmlns=\"DAV:\"> <allprop/> </propfind>");
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Does nothing when there is no real container. It stores the general options first, then
        /// applies the new profiles against the profiles currently saved, with no one-time category
        /// tasks.
        /// </summary>
        private static async Task SaveSettings(Options[] options, GeneralOptions generalOptions)
        {
            var componentContainer = ComponentContainer as ComponentContainer;
            if (componentContainer == null)
                return;
            await componentContainer
                .EditGeneralOptionsAsync(o => Tuple.Create(true, generalOptions));

            var loadedOptions = componentContainer.OptionsData.Load();

            await componentContainer.ApplyNewOptions(loadedOptions, options, generalOptions, Array.Empty<CalDavSynchronizer.Ui.Options.Models.OneTimeChangeCategoryTask>());
        }

        /// <summary>
        /// Returns an empty array instead of null when there is no container, so callers can
        /// enumerate the result directly.
        /// </summary>
        private static Options[] LoadOptions()
        {
            var componentContainer = ComponentContainer as ComponentContainer;
            return componentContainer?.OptionsData.Load() ?? Array.Empty<Options>();
        }

        /// <summary>
        /// True when the contact's parent folder is the Outlook folder of any loaded profile; each
        /// call reloads every profile.
        /// </summary>
        public static bool IsContactBlockedForChanges(ContactItem contact)
        {
            return LoadOptions().Select(a => a.OutlookFolderEntryId).Contains(((MAPIFolder)contact.Parent).EntryID);
        }

        /// <summary>
        /// Null when there is no real container; SynchronizeProfiles checks for this before it sets
        /// the debug flag.
        /// </summary>
        private static GeneralOptions LoadGeneralOptions()
        {
            var componentContainer = ComponentContainer as ComponentContainer;
            return componentContainer?.GeneralOptionsData.LoadOptions();
        }

        /// <summary>
        /// INIT
        /// </summary>
        private static async void StartupTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                s_logger.Info("StartupTimer_Tick entered.");
                // The timer is stopped and disposed on its first tick, so this initialization runs
                // once per Start.
                _startupTimer.Enabled = false;
                _startupTimer.Dispose();
                _startupTimer = null;

                // Only a real ComponentContainer ends the tick early; a
                // LoadErrorComponentContainer left by a failed attempt does not.
                if (ComponentContainer is ComponentContainer)
                {
                    s_logger.Info("ComponentContainer already created. StartupTimer_Tick exiting.");
                    return;
                }

                // Directory under the user's local application data that is passed to the
                // container for its data and log files.
                string dataDirectoryForLogFile = Path.Combine(
                                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                    "GALDELIX WorkSpace Outlook Plugin",
                                    "CalDavSync");

                ComponentContainer = new ComponentContainer(
                    Application,
                    new CalDavGeneralOptionsDataAccess(Application.Session.CurrentProfileName),
                    new CalDavSynchronizer.Implementation.ComWrappers.ComWrapperFactory(),
                    new CalDavSynchronizer.Implementation.ExceptionHandlingStrategy(),
                    NullUiService.Instance,
                    dataDirectoryForLogFile);

                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("ru-RU");

                ComponentContainer.SynchronizationFailedWhileReportsFormWasNotVisible += ComponentContainer_SynchronizationFailedWhileReportsFormWasNotVisible;
                ComponentContainer.StatusChanged += ComponentContainer_StatusChanged;

                // The synchronization context is ensured before the scheduler is initialized and
                // awaited.
                CalDavSynchronizer.ComponentContainer.EnsureSynchronizationContext();

                s_logger.Info("Initializing component container.");

                await ComponentContainer.InitializeSchedulerAndStartAsync();
                // A manual sync runs right after the scheduler starts, and only after that is the
                // periodic profile loop launched.
                await SynchronizeNow();

                s_logger.Info("StartupTimer_Tick exiting.");

                // Launched on the thread pool and not awaited, so the tick returns while the loop
                // keeps running.
                _ = Task.Run(async () => await SynchronizeProfilesTimer());
            }
            catch (System.Exception ex)
            {
                LoggerWm.Error(ex.ToString());
                // Any startup failure stores a LoadErrorComponentContainer holding the error text,
                // and the cast-based helpers then treat it as no container.
                ComponentContainer = new LoadErrorComponentContainer(ex.ToString());
                ExceptionHandler.Instance.DisplayException(ex, s_logger);
            }
        }

        /// <summary>
        /// Loops forever: it waits the calendar sync rate in minutes, then reloads the settings and
        /// syncs profiles. The wait uses the settings loaded in the previous cycle, so a changed
        /// rate takes effect one cycle later. A failed cycle is logged and the loop continues.
        /// </summary>
        private static async Task SynchronizeProfilesTimer()
        {
            var settings = Configuration.SettingsProvider.Load();
            while (true)
            {
                await Task.Delay(TimeSpan.FromMinutes(settings.CalendarSyncRate));

                try
                {
                    settings = Configuration.SettingsProvider.Load();
                    await SynchronizeProfiles(settings);
                }
                catch (System.Exception ex)
                {
                    s_logger?.Error(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Forwards the container's event to this class's subscribers, with a null sender.
        /// </summary>
        private static void ComponentContainer_SynchronizationFailedWhileReportsFormWasNotVisible(object sender, EventArgs e)
        {
            SynchronizationFailedWhileReportsFormWasNotVisible?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Forwards scheduler status changes with a null sender and the original arguments.
        /// </summary>
        private static void ComponentContainer_StatusChanged(object sender, SchedulerStatusEventArgs e)
        {
            StatusChanged?.Invoke(null, e);
        }

        // Handler for new Explorer events.
        private static void Explorers_NewExplorer(Explorer newExplorer)
        {
            // Activates each newly opened Explorer window.
            newExplorer.Activate();
        }

        private static void ThisAddIn_Quit()
        {
            // Disposes the container when Outlook quits, if one was ever created.
            ComponentContainer?.Dispose();
        }
        #endregion
    }

    public partial class CalendarFolderManager : FolderManager
    {
        public CalendarFolderManager(Microsoft.Office.Interop.Outlook.Application application, ILog logger) : base(application, logger)
        {
            // ВАЖНО: Переименовываем папки с точками ДО создания новых папок
            RenameFoldersWithDots();
        }

        /// <summary>
        /// Uses the session's default calendar folder, so name lookups and folder creation both
        /// happen directly under it.
        /// </summary>
        public override MAPIFolder GetDefaultFolder()
        {
            return GetNameSpace().GetDefaultFolder(OlDefaultFolders.olFolderCalendar);
        }

        /// <summary>
        /// Adds a calendar-type subfolder under the given parent.
        /// </summary>
        protected override MAPIFolder CreateFolder(MAPIFolder primaryFolder, string folderName)
        {
            // Замена точек в имени папки не нужна - переименование уже сделано в конструкторе
            return primaryFolder.Folders.Add(folderName, OlDefaultFolders.olFolderCalendar);
        }

        /// <summary>
        /// Смотрим все navigation-папки и переименовываем те, в имени которых есть точки (. → _)
        /// </summary>
        private void RenameFoldersWithDots()
        {
            // Any error aborts the rest of the rename pass but is only logged as a warning, so the
            // constructor never fails because of it.
            try
            {
                var groups = GetNavigationGroups();
                RenameFoldersInHierarchy(groups);
            }
            catch (System.Exception ex)
            {
                // Не прерываем работу - это доп. обработка
                _logger.Warn($"Ошибка при переименовании папок с точками: {ex.Message}");
            }
        }

        /// <summary>
        /// For each navigation folder whose short name contains a dot, for example 'Team.Dev', it
        /// sets the name to 'Team_Dev'. The rename is skipped if the parent is not a MAPIFolder or
        /// a navigation entry already displays the new name. Folders that cannot be read or have an
        /// empty name are also skipped.
        /// </summary>
        private void RenameFoldersInHierarchy(NavigationGroups groups)
        {
            if (groups == null) return;

            foreach (NavigationGroup group in groups)
            {
                if (group.NavigationFolders == null) continue;

                // Проходимся циклом, чтобы корректно освобождать каждый NavigationFolder
                foreach (NavigationFolder navFolder in group.NavigationFolders)
                {
                    try
                    {
                        string displayNameBefore = navFolder.DisplayName;

                        MAPIFolder innerFolder = null;

                        // 1) Получаем Folder
                        try
                        {
                            innerFolder = navFolder.Folder;
                        }
                        catch (System.Exception ex)
                        {
                            _logger.Debug($"Не удалось получить Folder для '{displayNameBefore}': {ex.Message}");
                        }

                        if (innerFolder == null)
                        {
                            _logger.Info($"Пропускаем (Folder == null): {displayNameBefore}");
                            continue;
                        }

                        // 2) Берём краткое имя папки
                        string shortName = innerFolder.Name;

                        if (string.IsNullOrEmpty(shortName))
                        {
                            _logger.Info($"Пропускаем пустое имя: {displayNameBefore}");
                            continue;
                        }

                        // 3) Проверяем, есть ли точка в кратком ИМЕНИ
                        if (shortName.Contains('.'))
                        {
                            string newName = shortName.Replace('.', '_');

                            if (innerFolder.Parent is MAPIFolder)
                            {
                                // Checks the display names across all groups, case-insensitively,
                                // so the rename does not create a duplicate name.
                                if (IsNameInNavigation(groups, newName))
                                {
                                    _logger.Warn($"Не удалось переименовать: папка '{newName}' уже существует.");
                                    continue;
                                }

                                _logger.Info($"Переименовываем: '{innerFolder.Name}' → '{newName}'");

                                // 4) Переименовываем через Folder.Name
                                innerFolder.Name = newName;
                            }
                            else
                            {
                                _logger.Info($"Пропускаем переименование (родитель не MAPIFolder): '{innerFolder.Name}'");
                            }
                        }
                    }
                    finally
                    {
                        // Releases every NavigationFolder visited, including those left early
                        // through continue.
                        if (System.Runtime.InteropServices.Marshal.IsComObject(navFolder))
                            System.Runtime.InteropServices.Marshal.ReleaseComObject(navFolder);
                    }
                }
            }
        }


        /// <summary>
        /// Case-insensitive search of display names across every group; returns false for null
        /// groups or an empty name.
        /// </summary>
        private bool IsNameInNavigation(NavigationGroups groups, string name)
        {
            if (groups == null || string.IsNullOrEmpty(name)) return false;

            foreach (NavigationGroup group in groups)
            {
                if (group.NavigationFolders == null) continue;

                foreach (var item in group.NavigationFolders)
                {
                    if (string.Equals(((NavigationFolder)item).DisplayName, name, StringComparison.OrdinalIgnoreCase))
                        return true;
                }
            }
            return false;
        }
    }
}
