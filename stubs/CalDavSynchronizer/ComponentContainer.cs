// Stand-in for the sync library's component container (CalDavSynchronizer), which no package
// registry serves. Real: the profiles (Options) and the general options are kept in files in the
// data directory given to the container, one pair per Outlook profile. Plain: the item-sync
// engine is not rebuilt; SynchronizeNow does one Depth 0 PROPFIND per active profile and reports
// progress after each, and no scheduler runs.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml.Serialization;
using CalDavSynchronizer.Contracts;
using CalDavSynchronizer.Implementation;
using CalDavSynchronizer.Implementation.ComWrappers;
using CalDavSynchronizer.Scheduling;
using CalDavSynchronizer.Ui;
using CalDavSynchronizer.Ui.Options.Models;
using log4net;

namespace CalDavSynchronizer
{
    public interface IComponentContainer : IDisposable
    {
        event EventHandler SynchronizationFailedWhileReportsFormWasNotVisible;

        event EventHandler<SchedulerStatusEventArgs> StatusChanged;

        Task InitializeSchedulerAndStartAsync();
    }

    public interface IOutlookAccountPasswordProvider
    {
    }

    internal static class XmlFile
    {
        private static readonly object Locker = new object();

        public static T Read<T>(string path, T defaultValue)
        {
            lock (Locker)
            {
                if (!File.Exists(path)) return defaultValue;
                using (var stream = File.OpenRead(path)) return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        public static void Write<T>(string path, T value)
        {
            lock (Locker)
                using (var stream = File.Create(path)) new XmlSerializer(typeof(T)).Serialize(stream, value);
        }
    }

    public class CalDavGeneralOptionsDataAccess
    {
        internal readonly string ProfileName;
        internal string DataDirectory;

        public CalDavGeneralOptionsDataAccess(string profileName)
        {
            ProfileName = profileName;
        }

        private string FilePath => Path.Combine(DataDirectory, $"general_{ProfileName}.xml");

        public GeneralOptions LoadOptions() => XmlFile.Read(FilePath, new GeneralOptions());

        public void SaveOptions(GeneralOptions options) => XmlFile.Write(FilePath, options);
    }

    public class OptionsDataAccess
    {
        private readonly string _filePath;

        internal OptionsDataAccess(string filePath)
        {
            _filePath = filePath;
        }

        public Options[] Load() => XmlFile.Read(_filePath, new Options[0]);

        public void Save(Options[] options) => XmlFile.Write(_filePath, options);
    }

    public class ComponentContainer : IComponentContainer
    {
        public ComponentContainer(Microsoft.Office.Interop.Outlook.Application application,
            CalDavGeneralOptionsDataAccess generalOptionsDataAccess, ComWrapperFactory comWrapperFactory,
            ExceptionHandlingStrategy exceptionHandlingStrategy, NullUiService uiService, string applicationDataDirectory)
        {
            Directory.CreateDirectory(applicationDataDirectory);
            generalOptionsDataAccess.DataDirectory = applicationDataDirectory;
            GeneralOptionsData = generalOptionsDataAccess;
            OptionsData = new OptionsDataAccess(Path.Combine(applicationDataDirectory, $"options_{generalOptionsDataAccess.ProfileName}.xml"));
        }

        public event EventHandler SynchronizationFailedWhileReportsFormWasNotVisible;

        public event EventHandler<SchedulerStatusEventArgs> StatusChanged;

        public OptionsDataAccess OptionsData { get; }

        public CalDavGeneralOptionsDataAccess GeneralOptionsData { get; }

        public static void EnsureSynchronizationContext()
        {
            if (SynchronizationContext.Current == null)
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        }

        public Task InitializeSchedulerAndStartAsync() => Task.FromResult(0);

        public Task EditGeneralOptionsAsync(Func<GeneralOptions, Tuple<bool, GeneralOptions>> editOptions)
        {
            var result = editOptions(GeneralOptionsData.LoadOptions());
            if (result.Item1)
                GeneralOptionsData.SaveOptions(result.Item2);
            return Task.FromResult(0);
        }

        public Task ApplyNewOptions(Options[] oldOptions, Options[] newOptions, GeneralOptions generalOptions,
            OneTimeChangeCategoryTask[] oneTimeTasks)
        {
            OptionsData.Save(newOptions);
            return Task.FromResult(0);
        }

        /// <summary>
        /// Checks each active profile's collection with one request; a failure raises
        /// SynchronizationFailedWhileReportsFormWasNotVisible after all have run.
        /// </summary>
        public async Task SynchronizeNow(IProgress<float> progress)
        {
            var profiles = OptionsData.Load().Where(o => !o.Inactive).ToArray();
            bool failed = false;
            for (int i = 0; i < profiles.Length; i++)
            {
                var profile = profiles[i];
                try
                {
                    await SynchronizerFactory.CreateWebDavClient(profile.UserName, profile.Password, profile.CalenderUrl,
                            TimeSpan.FromMinutes(1), profile.ServerAdapterType, false, profile.PreemptiveAuthentication,
                            profile.ForceBasicAuthentication, null, false, false)
                        .ExecuteWebDavRequestAndReadResponse(new Uri(profile.CalenderUrl), "PROPFIND", 0, null, null, "application/xml", null);
                }
                catch (Exception)
                {
                    failed = true;
                }
                progress.Report((i + 1f) / profiles.Length);
            }
            if (failed)
                SynchronizationFailedWhileReportsFormWasNotVisible?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Put in place of the container when the start fails, so nothing is loaded or saved.
    /// </summary>
    public class LoadErrorComponentContainer : IComponentContainer
    {
        public LoadErrorComponentContainer(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        public string ErrorMessage { get; }

        public Task InitializeSchedulerAndStartAsync() => Task.FromResult(0);

        public event EventHandler SynchronizationFailedWhileReportsFormWasNotVisible;

        public event EventHandler<SchedulerStatusEventArgs> StatusChanged;

        public void Dispose()
        {
        }
    }

    public class ExceptionHandler
    {
        public static readonly ExceptionHandler Instance = new ExceptionHandler();

        public void DisplayException(Exception exception, ILog logger)
        {
            logger.Error(exception.Message, exception);
            MessageBox.Show(exception.Message, "Ошибка синхронизации", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }
}

namespace CalDavSynchronizer.Implementation
{
    public class ExceptionHandlingStrategy
    {
    }
}

namespace CalDavSynchronizer.Implementation.ComWrappers
{
    public class ComWrapperFactory
    {
    }
}

namespace CalDavSynchronizer.Ui
{
    public class NullUiService
    {
        public static readonly NullUiService Instance = new NullUiService();
    }
}

namespace CalDavSynchronizer.Ui.Options.Models
{
    public class OneTimeChangeCategoryTask
    {
    }
}

namespace CalDavSynchronizer.Scheduling
{
    using CalDavSynchronizer.DataAccess;
    using System.Security;

    public class SchedulerStatusEventArgs : EventArgs
    {
    }

    public static class SynchronizerFactory
    {
        /// <summary>
        /// Token source of the workspace adapter; the add-in hands it in at its start.
        /// </summary>
        public static IAuthService AuthService { get; set; }

        /// <summary>
        /// Basic authentication when forced, otherwise Bearer: the workspace adapter takes its token
        /// from AuthService when one is set, every other adapter sends the password as it is.
        /// </summary>
        public static IWebDavClient CreateWebDavClient(string username, SecureString password, string serverUrl,
            TimeSpan timeout, ServerAdapterType serverAdapterType, bool closeConnectionAfterEachRequest,
            bool preemptiveAuthentication, bool forceBasicAuthentication, object proxyOptions,
            bool enableClientCertificate, bool acceptInvalidChars)
        {
            // This stub passes on only the user name, password, timeout, basic-authentication flag
            // and the adapter choice. It ignores serverUrl, closeConnectionAfterEachRequest,
            // preemptiveAuthentication, proxyOptions, enableClientCertificate and
            // acceptInvalidChars, whereas the library's factory uses them to set up its HTTP
            // client.
            return new WebDavClient(username, password, timeout, forceBasicAuthentication,
                serverAdapterType == ServerAdapterType.VkwsAdapter ? AuthService : null);
        }
    }
}
