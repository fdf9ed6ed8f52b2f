/*
 * Shows a top-most sign-in prompt on a thread of its own and reports the user's choice to an async
 * caller. Start keeps the caller's cancellation source, runs a message loop for the form and
 * returns a task. That task completes with true on Continue, or with false if the window closes
 * first. After Continue the window stays open until TryToClose closes it, or until the user closes
 * it, which cancels the shared source. The _continued and _closedByCaller flags decide which of
 * these the FormClosed handler does.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace AuthManager
{
    /// <summary>
    /// Small window saying that the browser opens for sign-in. Cancel before Continue answers
    /// false; after Continue, Cancel cancels the sign-in. It runs on a UI thread of its own.
    /// </summary>
    internal class AuthO2Form : Form, IAuthO2UI
    {
        /// <summary>
        /// It completes only once. TrySetResult lets Continue and FormClosed both try to complete
        /// it without throwing on the second call.
        /// </summary>
        private readonly TaskCompletionSource<bool> _startResult = new TaskCompletionSource<bool>();
        /// <summary>
        /// Set by Start. The FormClosed handler reads it only after Continue, so the form must be
        /// shown through Start.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private bool _continued;
        private bool _closedByCaller;

        public AuthO2Form()
        {
            Text = "Авторизация";
            ClientSize = new Size(360, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            TopMost = true;
            var label = new Label
            {
                Text = "Для входа откроется браузер. Нажмите «Продолжить» и войдите на открывшейся странице.",
                Location = new Point(12, 12),
                Size = new Size(336, 48)
            };
            var continueButton = new Button { Text = "Продолжить", Location = new Point(168, 72), Size = new Size(90, 26) };
            var cancelButton = new Button { Text = "Отмена", Location = new Point(264, 72), Size = new Size(84, 26) };
            continueButton.Click += (sender, e) =>
            {
                _continued = true;
                continueButton.Enabled = false;
                _startResult.TrySetResult(true);
            };
            cancelButton.Click += (sender, e) => Close();
            FormClosed += (sender, e) =>
            {
                // _continued is set only by the Continue click. Before it, the start task is
                // answered. After it, the source is cancelled unless TryToClose began the close.
                if (!_continued)
                    _startResult.TrySetResult(false);
                else if (!_closedByCaller)
                    _cancellationTokenSource.Cancel();
            };
            Controls.AddRange(new Control[] { label, continueButton, cancelButton });
        }

        public Task<bool> Start(CancellationTokenSource cancellationTokenSource)
        {
            _cancellationTokenSource = cancellationTokenSource;
            // Application.Run gives the form its own message loop. As a background thread it does
            // not keep the process alive, and the STA apartment is set before Start because
            // WinForms controls need it.
            var thread = new Thread(() => System.Windows.Forms.Application.Run(this)) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return _startResult.Task;
        }

        public void TryToClose()
        {
            _closedByCaller = true;
            // Before the handle exists, BeginInvoke cannot reach the form's thread, so no close is
            // sent. The flag above is still set.
            if (IsHandleCreated)
                BeginInvoke(new Action(Close));
        }
    }
}
