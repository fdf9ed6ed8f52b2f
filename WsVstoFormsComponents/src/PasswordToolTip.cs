using System.Drawing;
using System.Windows.Forms;

namespace WsVsto.Forms.Components
{
    /// <summary>
    /// A question mark drawn in the panel; pointing at it shows the hint over the parent form.
    /// </summary>
    public class PasswordToolTip
    {
        private readonly ToolTip _toolTip = new ToolTip();
        private readonly Form _parentForm;

        public PasswordToolTip(Panel panel, Form parentForm, string text)
        {
            _parentForm = parentForm;
            panel.Paint += (sender, e) => e.Graphics.DrawIcon(SystemIcons.Question, new Rectangle(Point.Empty, panel.Size));
            panel.MouseEnter += (sender, e) =>
                _toolTip.Show(text, _parentForm, _parentForm.PointToClient(panel.PointToScreen(new Point(panel.Width, panel.Height))));
            panel.MouseLeave += (sender, e) => Hide();
        }

        public void Hide()
        {
            _toolTip.Hide(_parentForm);
        }
    }
}
