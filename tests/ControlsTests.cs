/*
 * Tests WinForms parts of the add-in, each run on the one shared UI thread through UiThread.Run.
 * The account settings control is shown in a real form over a SettingsVm, and changes flow both
 * ways between the two. Its check button probes the fixture server, and MessagePump closes each
 * message box and keeps its text for the asserts. Other tests read private panels of BusyBoard by
 * reflection and check that the meeting error dialog picks its advice from the HTTP code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using CommonComponents.Forms;
using Configuration;
using GraphQL.Formatter;
using WebClientExtensions;
using WsVsto.Forms.Components;
using WsVsto.Forms.Components.Model;
using Xunit;

namespace WmTests
{
    [Collection("workspace")]
    public class ControlsTests
    {
        private const string Anna = "anna@example.test";
        private readonly WorkspaceFixture _server;

        public ControlsTests(WorkspaceFixture server)
        {
            _server = server;
        }

        /// <summary>
        /// Find searches nested controls too, and Single fails the test when the name matches no
        /// control or several.
        /// </summary>
        private static T Find<T>(Control parent, string name) where T : Control => (T)parent.Controls.Find(name, true).Single();

        /// <summary>
        /// Show hosts the control in a visible form and ties its tool tips to that form. The caller
        /// owns the form and disposes it.
        /// </summary>
        private static (Form Form, AccountSettingsControl Control) Show(SettingsVm vm)
        {
            var form = new Form();
            var control = new AccountSettingsControl(vm);
            form.Controls.Add(control);
            control.InitToolTip(form);
            form.Show();
            return (form, control);
        }

        [Fact]
        public void SaasLocksTheSsoBoxAndTypedFieldsReachTheViewModel()
        {
            UiThread.Run(() =>
            {
                var vm = new SettingsVm { SolutionType = SolutionType.OnPrem, UseSso = true };
                var (form, control) = Show(vm);
                using (form)
                {
                    var sso = Find<CheckBox>(control, "chbUseSso");
                    Assert.True(sso.Checked);
                    // Switching to Saas must uncheck and disable the SSO box and write false back
                    // to the view model. Switching back to OnPrem must enable the box again.
                    vm.SolutionType = SolutionType.Saas;
                    Assert.False(sso.Checked);
                    Assert.False(sso.Enabled);
                    Assert.False(vm.UseSso);
                    vm.SolutionType = SolutionType.OnPrem;
                    Assert.True(sso.Enabled);

                    Find<TextBox>(control, "tbEmailAddress").Text = "typed@example.test";
                    Find<TextBox>(control, "tbCalDavAddress").Text = "http://typed.example.test";
                    // ValidateChildren runs the validation of the text boxes, and the view model
                    // is read only after it.
                    control.ValidateChildren();
                    Assert.Equal("typed@example.test", vm.Email);
                    Assert.Equal("http://typed.example.test", vm.CalDavAddress);
                }
            });
        }

        [Fact]
        public void CheckAddressButtonRunsTheFourChecks()
        {
            UiThread.Run(() =>
            {
                // The fixture profile is set to on-prem with the same password the view model
                // carries, so all four checks can pass.
                _server.UseProfile(Anna, SolutionType.OnPrem, "anna-pass");
                var vm = new SettingsVm
                {
                    SolutionType = SolutionType.OnPrem, UseSso = true, Email = Anna, Password = "anna-pass",
                    CalDavAddress = _server.Url, CardDavAddress = _server.Url, WebDavAddress = _server.Url + "/",
                    GraphQlAddress = _server.Url + "/graphql"
                };
                var (form, control) = Show(vm);
                using (form)
                {
                    var button = Find<Button>(control, "checkConnection");
                    button.PerformClick();
                    // NextMessageBox pumps messages until a box opens, then closes it and returns
                    // its text, here the success message naming the four services.
                    Assert.Equal("Проверка сервисов CalDAV, CardDAV, WebDAV, GraphQL прошла успешно", MessagePump.NextMessageBox());

                    // Pointing only WebDAV at a free port with no listener makes that check fail,
                    // and the message names WebDAV.
                    vm.WebDavAddress = $"http://127.0.0.1:{WorkspaceFixture.FreePort()}/";
                    button.PerformClick();
                    Assert.Equal("Не удалось установить соединение с WebDAV", MessagePump.NextMessageBox());
                    // The test waits for the button to be enabled again so the check has finished
                    // before the form is disposed.
                    MessagePump.Until(() => button.Enabled);
                }
            });
        }

        [Fact]
        public void BusyBoardFillsTheHoursOfOneDayPerUserAndForAll()
        {
            UiThread.Run(() =>
            {
                var day = new DateTime(2026, 12, 15);
                FreeBusyEntry Entry(string user, DateTime from, DateTime to)
                    => new FreeBusyEntry { User = user, FreeBusy = new[] { new FreeBusyInfo { From = from, To = to } } };
                // Anna is busy from 9:15 to 11:40, which gives hours 9, 10 and 11. The other
                // user's intervals fall on the next day and from 19:00 to 21:00 the evening
                // before, so that user's row stays empty. The expected rows show no hour 15 for
                // Anna's second entry, and the users panel lists no second row for her.
                var data = new FreeBusyData
                {
                    FreeBusy = new[]
                    {
                        Entry(Anna, day.AddHours(9.25), day.AddHours(11 + 40 / 60.0)),
                        new FreeBusyEntry { User = "boris@example.test", FreeBusy = new[]
                        {
                            new FreeBusyInfo { From = day.AddDays(1).AddHours(9), To = day.AddDays(1).AddHours(10) },
                            new FreeBusyInfo { From = day.AddHours(-5), To = day.AddHours(-3) }
                        } },
                        Entry(Anna, day.AddHours(15), day.AddHours(16))
                    }
                };
                using (var board = new BusyBoard())
                {
                    // Both panels are private fields of BusyBoard, read by reflection.
                    var grid = (TableLayoutPanel)typeof(BusyBoard).GetField("pnlBusyness", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(board);
                    var users = (TableLayoutPanel)typeof(BusyBoard).GetField("pnlUsers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(board);
                    // BusyHours lists the columns 0 to 23 of a grid row that hold a TimeLabel.
                    // Rows 1 to 3 are checked in the order the users panel lists its labels.
                    int[] BusyHours(int row) => Enumerable.Range(0, 24).Where(hour => grid.GetControlFromPosition(hour, row) is TimeLabel).ToArray();
                    // A refresh with a time of day in the date shows the same day and disposes the
                    // labels it replaces.
                    foreach (var onDate in new[] { day, day.AddHours(12) })
                    {
                        // The labels of both panels are collected before each refresh, so the test
                        // can check afterwards that SetData disposed every one of them.
                        var replaced = grid.Controls.Cast<Control>().Concat(users.Controls.Cast<Control>()).ToList();
                        board.SetData(data, onDate, new Dictionary<string, string> { { Anna, "Анна Петрова" } });

                        Assert.All(replaced, label => Assert.True(label.IsDisposed));
                        Assert.Equal(new[] { 9, 10, 11 }, BusyHours(1));
                        Assert.Equal(new[] { 9, 10, 11 }, BusyHours(2));
                        Assert.Empty(BusyHours(3));
                        // The user with no display name in the dictionary is listed by address,
                        // after a common row and Anna's display name.
                        Assert.Equal(new[] { "Все участники", "Анна Петрова", "boris@example.test" },
                            users.Controls.Cast<Control>().Select(c => c.Text));
                    }
                }
            });
        }

        [Theory]
        [InlineData(401, "Сбой системы авторизации")]
        [InlineData(507, "Проблема с доступным пространством")]
        [InlineData(500, "Проблема с публикацией вложения")]
        public void MeetingErrorDialogGivesAdviceByCode(int code, string advice)
        {
            UiThread.Run(() =>
            {
                // The code sits inside the message text, which ClientWebException parses. The
                // dialog shows the raw text in its own box.
                var text = $"The remote server returned an error: ({code}) Error.";
                using (var form = new ErrorFormMeeting(new ClientWebException(new WebException(text), "PUT")))
                {
                    Assert.StartsWith(advice, Find<RichTextBox>(form, "richTextBoxError").Text);
                    Assert.Equal(text, Find<TextBox>(form, "textBoxMessage").Text);
                }
            });
        }

        [Fact]
        public void MeetingErrorDialogGivesGeneralAdviceForOtherExceptions()
        {
            UiThread.Run(() =>
            {
                // An exception that is not a web error gets the same general advice as 500, with
                // its own message shown.
                using (var form = new ErrorFormMeeting(new InvalidOperationException("boom")))
                {
                    Assert.StartsWith("Проблема с публикацией вложения", Find<RichTextBox>(form, "richTextBoxError").Text);
                    Assert.Equal("boom", Find<TextBox>(form, "textBoxMessage").Text);
                }
            });
        }
    }
}
