/*
 * Without a control box the user cannot close the window from its title bar. It stays open until
 * the code that made it closes it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Sync.UIService
{
    /// <summary>
    /// Small window with the progress of a manual sync.
    /// </summary>
    internal class ProgressForm : Form, IProgressBar
    {
        private readonly ProgressBar _progressBar;

        public ProgressForm()
        {
            Text = "Синхронизация";
            ClientSize = new Size(320, 48);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ControlBox = false;
            _progressBar = new ProgressBar { Location = new Point(12, 12), Size = new Size(296, 24) };
            Controls.Add(_progressBar);
        }

        public void SetProgressValue(int percent)
        {
            // A ProgressBar's default range is 0 to 100. A value outside the range throws
            // ArgumentOutOfRangeException.
            _progressBar.Value = percent;
        }
    }
}
