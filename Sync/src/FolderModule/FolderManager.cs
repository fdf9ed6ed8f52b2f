/*
 * Base for Outlook folder managers. Subclasses supply the default folder, the navigation groups
 * and the way a subfolder is created, and the shared code finds, creates, groups and deletes
 * folders on top of them. Lookup by name scans only the direct subfolders of the default folder.
 * Lookup and deletion by id walk every folder of every navigation group. GetOrCreateFolder(name,
 * group) resolves or creates the folder first, then the group, and then adds the folder to that
 * group.
 */
using System;
using log4net;
using Microsoft.Office.Interop.Outlook;
using Sync.Extensions;
using Application = Microsoft.Office.Interop.Outlook.Application;

namespace Sync.FolderModule
{
    public abstract class FolderManager : IFolderManager
    {
        protected readonly Application _application;
        protected readonly ILog _logger;

        public FolderManager(Application application, ILog logger)
        {
            _application = application;
            _logger = logger;
        }

        /// <summary>
        /// Deletes the first navigation folder whose EntryID equals folderId and stops there. A
        /// folder that throws while being read or deleted is logged and skipped, and an id that
        /// matches nothing changes nothing and raises no error.
        /// </summary>
        public void DeleteFolder(string folderId)
        {
            NavigationGroups groups = GetNavigationGroups();
            foreach(NavigationGroup group in groups)
            {
                foreach(NavigationFolder navFolder in group.NavigationFolders)
                {
                    try
                    {
                        MAPIFolder folder = navFolder.Folder;
                        if(folder.EntryID == folderId)
                        {
                            folder.Delete();
                            return;
                        }
                    }catch(System.Exception e)
                    {
                        _logger.Error(e);
                    }
                }
            }
        }

        public abstract MAPIFolder GetDefaultFolder();

        /// <summary>
        /// Creates the folder directly under the default folder without checking for an existing
        /// one of the same name; GetOrCreateFolder does that check first.
        /// </summary>
        public MAPIFolder CreateFolder(string folderName)
        {
            var defaultFolder = GetDefaultFolder();

            return CreateFolder(defaultFolder, folderName);
        }

        public MAPIFolder GetOrCreateFolder(string folderName, string groupName)
        {
            var folder = GetOrCreateFolder(folderName);
            var group = GetOrCreateFolderGroup(groupName);

            // A failed add is only logged, so the caller still gets the folder even if it never
            // appears in the group.
            try
            {
                group.NavigationFolders.Add(folder);
            }catch
            {
                _logger.Error("Не удалось переместить календарь " + folderName + " в группу " + groupName);
            }

            return folder;
        }

        /// <summary>
        /// Searches only the direct subfolders of the default folder, and nested folders are not
        /// found. Because CompareNames is used, 'Work' matches a folder named 'work' or 'Work (This
        /// computer only)'.
        /// </summary>
        public bool TryGetFolder(string folderName, out MAPIFolder folder)
        {
            foreach (MAPIFolder innerFolder in GetDefaultFolder().Folders)
            {
                if (CompareNames(innerFolder.Name, folderName))
                {
                    folder = innerFolder;
                    return true;
                }
            }

            folder = null;
            return false;
        }

        public MAPIFolder GetOrCreateFolder(string folderName)
        {
            if (TryGetFolder(folderName, out var folder))
                return folder;

            return CreateFolder(folderName);
        }

        /// <summary>
        /// Group names are compared with ==, so unlike folder names they are case-sensitive; if no
        /// group matches, a new one is created.
        /// </summary>
        public NavigationGroup GetOrCreateFolderGroup(string groupName)
        {
            var navigationGroups = GetNavigationGroups();

            foreach (NavigationGroup navigationGroup in navigationGroups)
                if (navigationGroup.Name == groupName)
                    return navigationGroup;

            return navigationGroups.Create(groupName);
        }

        /// <summary>
        /// Walks the groups the same way DeleteFolder does, but folders that throw on access are
        /// skipped silently; null means no navigation folder has that EntryID.
        /// </summary>
        public MAPIFolder GetFolderById(string folderId)
        {
            NavigationGroups groups = GetNavigationGroups();
            foreach (NavigationGroup group in groups)
            {
                foreach (NavigationFolder navFolder in group.NavigationFolders)
                {
                    try
                    {
                        MAPIFolder folder = navFolder.Folder;
                        if (folder.EntryID == folderId)
                        {
                            return folder;
                        }
                    }
                    catch
                    {
                        continue;
                    }
                }
            }
            return null;

        }

        protected abstract NavigationGroups GetNavigationGroups();

        protected NameSpace GetNameSpace()
        {
            return _application.GetNamespace("MAPI");
        }

        protected NavigationModules GetNavigationModules()
        {
            return _application.ActiveExplorer().NavigationPane.Modules;
        }

        protected abstract MAPIFolder CreateFolder(MAPIFolder primaryFolder, string folderName);

        /// <summary>
        /// Case-insensitive match on the bare name, or on the name followed by the local-only
        /// suffix in English or in Russian.
        /// </summary>
        private bool CompareNames(string folderName, string targetName)
        {
            return string.Equals(folderName, targetName, StringComparison.InvariantCultureIgnoreCase)
                || string.Equals(folderName, targetName + " (только этот компьютер)", StringComparison.InvariantCultureIgnoreCase)
                || string.Equals(folderName, targetName + " (This computer only)", StringComparison.InvariantCultureIgnoreCase);
        }

    }
}
