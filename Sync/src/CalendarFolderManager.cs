/*
 * Returns the navigation groups of Outlook's calendar module. The cast holds because the calendar
 * module type is the one requested.
 */
using Microsoft.Office.Interop.Outlook;

namespace Sync
{
    public partial class CalendarFolderManager
    {
        protected override NavigationGroups GetNavigationGroups()
            => ((CalendarModule)GetNavigationModules().GetNavigationModule(OlNavigationModuleType.olModuleCalendar)).NavigationGroups;
    }
}
