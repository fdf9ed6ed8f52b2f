// Plays Outlook for the add-in, and nothing more: the Outlook stand-in's Application for the
// profile named on the command line, SyncModule.Start, the message loop. When its window is
// closed, or after the number of seconds given as the second argument, it raises Quit and prints
// the navigation groups with their folders.
//   mono OutlookHost.exe <profile> [seconds]
using System;
using Microsoft.Office.Interop.Outlook;
using Sync;
using Form = System.Windows.Forms.Form;

namespace OutlookHost
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            var application = new Application(args.Length > 0 ? args[0] : "Outlook");
            var window = new Form { Text = "Outlook: " + application.Session.CurrentProfileName, Width = 480, Height = 120 };
            if (args.Length > 1)
            {
                var timer = new System.Windows.Forms.Timer { Interval = int.Parse(args[1]) * 1000 };
                timer.Tick += (sender, e) => window.Close();
                timer.Start();
            }

            SyncModule.Start(application);
            System.Windows.Forms.Application.Run(window);
            application.RaiseQuit();

            foreach (var type in new[] { OlNavigationModuleType.olModuleCalendar, OlNavigationModuleType.olModuleContacts })
            {
                var module = application.ActiveExplorer().NavigationPane.Modules.GetNavigationModule(type);
                Console.WriteLine(module.Name);
                foreach (NavigationGroup group in module.NavigationGroups)
                {
                    Console.WriteLine("  " + group.Name);
                    foreach (NavigationFolder folder in group.NavigationFolders)
                        Console.WriteLine("    " + folder.DisplayName);
                }
            }
        }
    }
}
