/*
 * Builds a fixed-size dialog with a prompt label, one text box prefilled with the given value, and
 * OK and Cancel buttons. Enter and Escape press these buttons, and their DialogResults close the
 * form under ShowDialog. isPassword masks the input with the system password character.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Sync.UIService
{
    /// <summary>
    /// Asks for one line of text, e.g. a folder name or a password.
    /// </summary>
    internal class InputForm : Form
    {
        private readonly TextBox _textBox;

        public InputForm(string title, string prompt, string value, bool isPassword)
        {
            Text = title;
            ClientSize = new Size(380, 104);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            _textBox = new TextBox { Text = value, Location = new Point(12, 36), Size = new Size(356, 22), UseSystemPasswordChar = isPassword };
            var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(212, 68), Size = new Size(75, 26) };
            var cancelButton = new Button { Text = "Отмена", DialogResult = DialogResult.Cancel, Location = new Point(293, 68), Size = new Size(75, 26) };
            Controls.AddRange(new Control[] { new Label { Text = prompt, Location = new Point(12, 12), Size = new Size(356, 20) }, _textBox, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// Reads the text box live, so it holds whatever was typed, even after Cancel.
        /// </summary>
        public string Value => _textBox.Text;
    }
}
