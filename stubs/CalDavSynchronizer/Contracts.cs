// Stand-in for the CalDAV/CardDAV sync library (CalDavSynchronizer), which no package registry
// serves: the profile and general options that the add-in fills, with only the members it sets.
using System;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using CalDavSynchronizer.Utilities;

namespace CalDavSynchronizer.Contracts
{
    public enum ServerAdapterType
    {
        WebDavHttpClientBased,
        VkwsAdapter,
        GenericCalDavWithContacts,
        GoogleWithContacts
    }

    public enum ConflictResolution
    {
        Automatic
    }

    public enum SynchronizationMode
    {
        MergeInBothDirections,
        MergeServerIntoOutlook
    }

    public enum ReminderMapping
    {
        @true,
        JustUpcoming
    }

    public class EventMappingConfiguration
    {
        public ReminderMapping MapReminder { get; set; }
        public bool MapAttendees { get; set; }
        public bool MapBody { get; set; }
        public bool ScheduleAgentClient { get; set; }
        public bool OrganizerAsDelegate { get; set; }
        public bool UseGlobalAppointmentID { get; set; }
        public bool CleanupDuplicateEvents { get; set; }
    }

    /// <summary>
    /// One sync profile: a server collection and the Outlook folder it is kept in.
    /// </summary>
    public class Options
    {
        public string Name { get; set; }
        public Guid Id { get; set; }
        public bool Inactive { get; set; }
        public string CalenderUrl { get; set; }
        public string EmailAddress { get; set; }
        public string UserName { get; set; }
        public bool IgnoreSynchronizationTimeRange { get; set; }
        public int DaysToSynchronizeInThePast { get; set; }
        public int DaysToSynchronizeInTheFuture { get; set; }
        public ServerAdapterType ServerAdapterType { get; set; }
        public ConflictResolution ConflictResolution { get; set; }
        public bool PreemptiveAuthentication { get; set; }
        public bool ForceBasicAuthentication { get; set; }
        public int SynchronizationIntervalInMinutes { get; set; }
        public SynchronizationMode SynchronizationMode { get; set; }
        public bool EnableChangeTriggeredSynchronization { get; set; }
        public bool IsChunkedSynchronizationEnabled { get; set; }
        public EventMappingConfiguration MappingConfiguration { get; set; }
        public string OutlookFolderAccountName { get; set; }
        public string OutlookFolderEntryId { get; set; }
        public string OutlookFolderStoreId { get; set; }

        [XmlIgnore]
        public SecureString Password { get; set; }

        /// <summary>
        /// The password as stored in the options file, protected for the current user.
        /// </summary>
        public string ProtectedPassword
        {
            get => Password == null ? null : Convert.ToBase64String(ProtectedData.Protect(
                Encoding.UTF8.GetBytes(SecureStringUtility.ToUnsecureString(Password)), null, DataProtectionScope.CurrentUser));
            set => Password = value == null ? null : Encoding.UTF8.GetString(ProtectedData.Unprotect(
                Convert.FromBase64String(value), null, DataProtectionScope.CurrentUser)).ToSecureString();
        }
    }

    public class GeneralOptions
    {
        public bool EnableDebugLog { get; set; }
    }
}
