// Stand-in for Outlook's interop assembly (Microsoft.Office.Interop.Outlook): Outlook is the host
// of the add-in and is not on this machine. A plain in-memory model with only the members the
// add-in calls: one profile with default Calendar and Contacts folders, each in the first
// navigation group of its module, and one explorer. As in Outlook, a new folder shows in its
// module's first navigation group, a folder stands in one group of its module at a time, Delete
// removes a folder from its parent and from the groups, and EntryIDs are unique.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlDefaultFolders
    {
        olFolderCalendar = 9,
        olFolderContacts = 10
    }

    public enum OlNavigationModuleType
    {
        olModuleCalendar = 1,
        olModuleContacts = 2
    }

    public delegate void ApplicationEvents_11_QuitEventHandler();

    public delegate void ExplorersEvents_NewExplorerEventHandler(Explorer Explorer);

    public interface ApplicationEvents_11_Event
    {
        event ApplicationEvents_11_QuitEventHandler Quit;
    }

    public class Application : ApplicationEvents_11_Event
    {
        internal readonly CalendarModule CalendarModule;
        internal readonly ContactsModule ContactsModule;

        public Application(string profileName)
        {
            Session = new NameSpace(this, profileName);
            CalendarModule = new CalendarModule(Session.GetDefaultFolder(OlDefaultFolders.olFolderCalendar), "Мои календари");
            ContactsModule = new ContactsModule(Session.GetDefaultFolder(OlDefaultFolders.olFolderContacts), "Мои контакты");
            Explorers = new Explorers(new Explorer(new NavigationPane(new NavigationModules(CalendarModule, ContactsModule))));
        }

        public NameSpace Session { get; }

        public Explorers Explorers { get; }

        public event ApplicationEvents_11_QuitEventHandler Quit;

        /// <summary>
        /// The type argument is ignored here; in Outlook "MAPI" is the only supported type.
        /// </summary>
        public NameSpace GetNamespace(string type) => Session;

        public Explorer ActiveExplorer() => Explorers.First;

        /// <summary>
        /// What Outlook does when it closes: raises Quit.
        /// </summary>
        public void RaiseQuit() => Quit?.Invoke();

        internal NavigationModule ModuleOf(OlDefaultFolders type)
            => type == OlDefaultFolders.olFolderCalendar ? CalendarModule : (NavigationModule)ContactsModule;
    }

    public class NameSpace
    {
        private readonly Dictionary<OlDefaultFolders, MAPIFolder> _defaultFolders;

        internal NameSpace(Application application, string profileName)
        {
            CurrentProfileName = profileName;
            _defaultFolders = new Dictionary<OlDefaultFolders, MAPIFolder>
            {
                { OlDefaultFolders.olFolderCalendar, new MAPIFolder(application, "Календарь", OlDefaultFolders.olFolderCalendar, this) },
                { OlDefaultFolders.olFolderContacts, new MAPIFolder(application, "Контакты", OlDefaultFolders.olFolderContacts, this) }
            };
        }

        public string CurrentProfileName { get; }

        public MAPIFolder GetDefaultFolder(OlDefaultFolders folderType) => _defaultFolders[folderType];
    }

    public class MAPIFolder
    {
        private readonly Application _application;
        private readonly OlDefaultFolders _type;

        internal MAPIFolder(Application application, string name, OlDefaultFolders type, object parent)
        {
            _application = application;
            _type = type;
            Name = name;
            Parent = parent;
            Folders = new Folders(this);
        }

        public string EntryID { get; } = Guid.NewGuid().ToString("N").ToUpperInvariant();

        /// <summary>
        /// Every folder reports this same fixed StoreID, whereas Outlook gives the entry ID of the
        /// folder's own store.
        /// </summary>
        public string StoreID => "STORE";

        public string Name { get; set; }

        public object Parent { get; private set; }

        public Folders Folders { get; }

        public void Delete()
        {
            (Parent as MAPIFolder)?.Folders.Remove(this);
            foreach (NavigationGroup group in _application.ModuleOf(_type).NavigationGroups)
                group.NavigationFolders.Remove(this);
            Parent = null;
        }

        internal MAPIFolder CreateChild(string name, OlDefaultFolders type)
        {
            var folder = new MAPIFolder(_application, name, type, this);
            _application.ModuleOf(type).NavigationGroups.First.NavigationFolders.Add(folder);
            return folder;
        }
    }

    public class Folders : IEnumerable
    {
        private readonly MAPIFolder _owner;
        private readonly List<MAPIFolder> _folders = new List<MAPIFolder>();

        internal Folders(MAPIFolder owner)
        {
            _owner = owner;
        }

        public MAPIFolder Add(string Name, object Type)
        {
            if (_folders.Any(f => string.Equals(f.Name, Name, StringComparison.OrdinalIgnoreCase)))
                throw new InvalidOperationException("Папка с таким именем уже существует: " + Name);
            // A missing Type fails this cast, whereas Outlook then gives the new folder the type
            // of the folder it is created in.
            var folder = _owner.CreateChild(Name, (OlDefaultFolders)Type);
            _folders.Add(folder);
            return folder;
        }

        internal void Remove(MAPIFolder folder) => _folders.Remove(folder);

        public IEnumerator GetEnumerator() => _folders.ToList().GetEnumerator();
    }

    public class Explorers
    {
        private readonly List<Explorer> _explorers;

        internal Explorers(Explorer explorer)
        {
            _explorers = new List<Explorer> { explorer };
        }

        /// <summary>
        /// Never raised by this stub; Outlook raises it when a new explorer window opens.
        /// </summary>
        public event ExplorersEvents_NewExplorerEventHandler NewExplorer;

        internal Explorer First => _explorers[0];
    }

    public class Explorer
    {
        internal Explorer(NavigationPane navigationPane)
        {
            NavigationPane = navigationPane;
        }

        public NavigationPane NavigationPane { get; }

        /// <summary>
        /// Does nothing here; in Outlook it brings the explorer window to the foreground.
        /// </summary>
        public void Activate()
        {
        }
    }

    public class NavigationPane
    {
        internal NavigationPane(NavigationModules modules)
        {
            Modules = modules;
        }

        public NavigationModules Modules { get; }
    }

    public class NavigationModules
    {
        private readonly NavigationModule[] _modules;

        internal NavigationModules(params NavigationModule[] modules)
        {
            _modules = modules;
        }

        public NavigationModule GetNavigationModule(OlNavigationModuleType ModuleType)
            => _modules.First(m => m.NavigationModuleType == ModuleType);
    }

    public abstract class NavigationModule
    {
        protected NavigationModule(OlNavigationModuleType type, string name, MAPIFolder defaultFolder, string firstGroupName)
        {
            NavigationModuleType = type;
            Name = name;
            NavigationGroups = new NavigationGroups(this);
            NavigationGroups.Create(firstGroupName).NavigationFolders.Add(defaultFolder);
        }

        public OlNavigationModuleType NavigationModuleType { get; }

        public string Name { get; }

        public NavigationGroups NavigationGroups { get; }
    }

    public class CalendarModule : NavigationModule
    {
        internal CalendarModule(MAPIFolder defaultFolder, string firstGroupName)
            : base(OlNavigationModuleType.olModuleCalendar, "Календарь", defaultFolder, firstGroupName)
        {
        }
    }

    public class ContactsModule : NavigationModule
    {
        internal ContactsModule(MAPIFolder defaultFolder, string firstGroupName)
            : base(OlNavigationModuleType.olModuleContacts, "Контакты", defaultFolder, firstGroupName)
        {
        }
    }

    public class NavigationGroups : IEnumerable
    {
        private readonly NavigationModule _module;
        private readonly List<NavigationGroup> _groups = new List<NavigationGroup>();

        internal NavigationGroups(NavigationModule module)
        {
            _module = module;
        }

        internal NavigationGroup First => _groups[0];

        public NavigationGroup Create(string GroupDisplayName)
        {
            var group = new NavigationGroup(GroupDisplayName, this);
            _groups.Add(group);
            return group;
        }

        public IEnumerator GetEnumerator() => _groups.ToList().GetEnumerator();
    }

    public class NavigationGroup
    {
        internal NavigationGroup(string name, NavigationGroups groups)
        {
            Name = name;
            NavigationFolders = new NavigationFolders(groups);
        }

        public string Name { get; }

        public NavigationFolders NavigationFolders { get; }
    }

    public class NavigationFolders : IEnumerable
    {
        private readonly NavigationGroups _groups;
        private readonly List<NavigationFolder> _folders = new List<NavigationFolder>();

        internal NavigationFolders(NavigationGroups groups)
        {
            _groups = groups;
        }

        /// <summary>
        /// Moves the folder here from the module's other groups.
        /// </summary>
        public NavigationFolder Add(MAPIFolder Folder)
        {
            foreach (NavigationGroup group in _groups)
                group.NavigationFolders.Remove(Folder);
            var navigationFolder = new NavigationFolder(Folder);
            _folders.Add(navigationFolder);
            return navigationFolder;
        }

        internal void Remove(MAPIFolder folder) => _folders.RemoveAll(f => f.Folder.EntryID == folder.EntryID);

        public IEnumerator GetEnumerator() => _folders.ToList().GetEnumerator();
    }

    public class NavigationFolder
    {
        internal NavigationFolder(MAPIFolder folder)
        {
            Folder = folder;
        }

        public MAPIFolder Folder { get; }

        public string DisplayName => Folder.Name;
    }

    public class ContactItem
    {
        public ContactItem(MAPIFolder parent)
        {
            Parent = parent;
        }

        public object Parent { get; }
    }
}
