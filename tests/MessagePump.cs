using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

namespace WmTests
{
    /// <summary>
    /// One thread for all WinForms work of the tests: Mono's WinForms posts to the first thread
    /// that used it, while xunit may run each test on another thread.
    /// </summary>
    internal static class UiThread
    {
        private static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();

        static UiThread()
        {
            var thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                foreach (var work in Work.GetConsumingEnumerable()) work();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void Run(Action action)
        {
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Work.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            error?.Throw();
        }
    }

    /// <summary>
    /// Runs the WinForms message loop of the test thread until a condition holds, closing message
    /// boxes as they open and keeping their texts.
    /// </summary>
    internal static class MessagePump
    {
        public static string LastMessageBoxText;

        public static void Until(Func<bool> condition, int timeoutMs = 20000)
        {
            using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) => CloseMessageBoxes();
                timer.Start();
                var until = DateTime.Now.AddMilliseconds(timeoutMs);
                while (!condition() && DateTime.Now < until)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
            }
            Xunit.Assert.True(condition(), "timed out pumping messages");
        }

        /// <summary>
        /// Pumps until a message box opens and gives its text.
        /// </summary>
        public static string NextMessageBox()
        {
            LastMessageBoxText = null;
            Until(() => LastMessageBoxText != null);
            return LastMessageBoxText;
        }

        private static void CloseMessageBoxes()
        {
            foreach (var box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
            {
                LastMessageBoxText = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
                box.Close();
            }
        }
    }
}
