/*
 * Contract the sync code uses for Outlook folders: find, create, group and delete them by name or
 * EntryID; FolderManager implements it.
 */
using Microsoft.Office.Interop.Outlook;

namespace Sync.FolderModule
{
    public interface IFolderManager
    {
        void DeleteFolder(string folderId);

        MAPIFolder CreateFolder(string folderName);

        MAPIFolder GetFolderById(string folderId);

        MAPIFolder GetOrCreateFolder(string folderName, string groupName);

        bool TryGetFolder(string folderName, out MAPIFolder folder);

        MAPIFolder GetOrCreateFolder(string folderName);

        NavigationGroup GetOrCreateFolderGroup(string groupName);

        MAPIFolder GetDefaultFolder();
    }
}
