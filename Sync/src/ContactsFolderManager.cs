/*
 * Supplies the contacts-specific parts of FolderManager by overriding how the default folder is
 * found, how a subfolder is created and where navigation groups are read from, so shared folder
 * logic works on the Outlook contacts tree and the Contacts navigation pane.
 */
using Microsoft.Office.Interop.Outlook;
using log4net;
using Sync.FolderModule;

namespace Sync
{
    /// <summary>
    /// Folder manager for contacts: the default folder and new subfolders are the Outlook contacts
    /// type.
    /// </summary>
    public class ContactsFolderManager : FolderManager
    {
        public ContactsFolderManager
            (
                Application application,
                ILog logger
            )
        : base(application, logger)
        {
        }

        public override MAPIFolder GetDefaultFolder() 
            => GetNameSpace().GetDefaultFolder(OlDefaultFolders.olFolderContacts);

        /// <summary>
        /// Passing the contacts folder type makes the new subfolder hold contact items rather than
        /// inheriting a mail type.
        /// </summary>
        protected override MAPIFolder CreateFolder( MAPIFolder primaryFolder, 
                                                    string folderName)
             => primaryFolder.Folders.Add(folderName, OlDefaultFolders.olFolderContacts);

        /// <summary>
        /// The cast holds because the module is requested by the contacts module type.
        /// </summary>
        protected override NavigationGroups GetNavigationGroups()
            => ((ContactsModule)GetNavigationModules().GetNavigationModule(OlNavigationModuleType.olModuleContacts)).NavigationGroups;
        
    }
}
