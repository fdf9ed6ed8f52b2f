/*
 * Reports whether a navigation folder list holds a given folder, matching on EntryID rather than
 * on object identity.
 */
using Microsoft.Office.Interop.Outlook;

namespace Sync.Extensions
{
    internal static class NavigationFolderExtension
    {
        public static bool Contains(this NavigationFolders navFolders, MAPIFolder folder)
        {
            foreach (NavigationFolder navFolder in navFolders)
                if (navFolder.Folder.EntryID == folder.EntryID)
                    return true;

            return false;
        }
    }
}
