// The caller's part for the controls, as the add-in's windows use them in Outlook:
//   settings <profile> [<setting>=<value>...]  account settings for the profile's stored settings
//                                             (the pairs are set first); Save stores them
//   busy <profile> <date> <email>...          free/busy of those users on that day
//   error <code>                              meeting error dialog for that HTTP code
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using AuthManager;
using CommonComponents.Forms;
using Configuration;
using GraphQL;
using WebClientExtensions;
using WsVsto.Forms.Components;
using WsVsto.Forms.Components.Model;

namespace Components
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            // An unknown first argument matches no case, so Main returns without opening any
            // window; too few arguments for a case throw IndexOutOfRangeException before any
            // window is created.
            switch (args[0])
            {
                case "settings":
                    // Skip(2) passes on every argument after the profile name as name=value pairs
                    // for CreateSettingsWindow.
                    Application.Run(CreateSettingsWindow(args[1], args.Skip(2)));
                    break;
                case "busy":
                    // The date is parsed with the current culture. Every argument after the date
                    // is taken as an email address.
                    Application.Run(CreateBusyWindow(args[1], DateTime.Parse(args[2]), args.Skip(3).ToArray()));
                    break;
                case "error":
                    // The code exists only as text in the WebException message, with "PUT" as the
                    // method. The WebException is built from a message alone, so no HTTP response
                    // is attached to it.
                    Application.Run(new ErrorFormMeeting(new ClientWebException(
                        new WebException($"The remote server returned an error: ({args[1]}) Error."), "PUT")));
                    break;
            }
        }

        private static Form CreateSettingsWindow(string profile, IEnumerable<string> assignments)
        {
            SettingsProvider.Init(profile);
            var settings = SettingsProvider.Load();
            // Split with a count of 2 cuts only at the first '=', so "Url=a?b=c" gives the name
            // "Url" and the value "a?b=c". An argument without '=' gives a one-element array, and
            // pair[1] then throws.
            foreach (var pair in assignments.Select(a => a.Split(new[] { '=' }, 2)))
            {
                // GetProperty returns null for a name that Settings does not have, and the
                // SetValue call below then throws.
                var property = typeof(Settings).GetProperty(pair[0]);
                // Enum properties take a member name or a number, as in "SolutionType=1". Other
                // types go through Convert.ChangeType, so "UseSso=true" becomes the bool true.
                property.SetValue(settings, property.PropertyType.IsEnum
                    ? Enum.Parse(property.PropertyType, pair[1])
                    : Convert.ChangeType(pair[1], property.PropertyType));
            }
            // The control edits this copy of the eight settings, not the loaded Settings object.
            // The values reach Settings and the store only through the Save handler below; closing
            // the window any other way discards the edits.
            var vm = new SettingsVm
            {
                SolutionType = settings.SolutionType, UseSso = settings.UseSso, CalDavAddress = settings.CalDavAddress,
                CardDavAddress = settings.CardDavAddress, WebDavAddress = settings.WebDavAddress,
                GraphQlAddress = settings.GraphQlAddress, Email = settings.Email, Password = settings.Password
            };
            var window = new Form { Text = "Учетная запись: " + profile, Width = 560, Height = 530 };
            var control = new AccountSettingsControl(vm) { Dock = DockStyle.Fill };
            var save = new Button { Text = "Сохранить", Dock = DockStyle.Bottom, Height = 30 };
            save.Click += (sender, e) =>
            {
                // The result of ValidateChildren is not checked, so the Save handler copies the
                // values and saves them whether or not validation succeeds.
                window.ValidateChildren();
                settings.SolutionType = vm.SolutionType;
                settings.UseSso = vm.UseSso;
                settings.CalDavAddress = vm.CalDavAddress;
                settings.CardDavAddress = vm.CardDavAddress;
                settings.WebDavAddress = vm.WebDavAddress;
                settings.GraphQlAddress = vm.GraphQlAddress;
                settings.Email = vm.Email;
                settings.Password = vm.Password;
                SettingsProvider.Save(settings);
                window.Close();
            };
            // The Fill control is added before the Bottom button because WinForms docks controls
            // from the end of the collection back. The button takes its strip at the bottom first,
            // and the Fill control gets the space that is left.
            window.Controls.Add(control);
            window.Controls.Add(save);
            control.InitToolTip(window);
            return window;
        }

        private static Form CreateBusyWindow(string profile, DateTime day, string[] emails)
        {
            SettingsProvider.Init(profile);
            var window = new Form { Text = "Занятость: " + day.ToShortDateString(), Width = 820, Height = 460 };
            var board = new BusyBoard { Dock = DockStyle.Fill };
            window.Controls.Add(board);
            window.Load += async (sender, e) =>
            {
                board.Init();
                // The request covers one day: from the given day to the same time one day later.
                var data = await new FreeBusyService(new AuthServiceVM()).GetFreeBusyDataAsync(emails, day, day.AddDays(1));
                board.SetData(data, day, new Dictionary<string, string>());
            };
            return window;
        }
    }
}
