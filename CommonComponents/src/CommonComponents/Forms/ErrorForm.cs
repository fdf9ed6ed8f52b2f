/*
 * Builds the error window in code. It has a read-only message box, a read-only rich text box that
 * stays empty until a derived form fills it, and an OK button that Enter also presses. The
 * exception is logged as soon as the form is constructed, whether or not it is ever shown.
 */
using NLog;
using System;
using System.Drawing;
using System.Windows.Forms;
using WebClientExtensions;

namespace CommonComponents.Forms
{
    /// <summary>
    /// Error dialog: logs the exception through the given logger and shows its message (for a
    /// ClientWebException, the server's error text); derived forms add their advice with
    /// FillTextErrorRichBox.
    /// </summary>
    public class ErrorForm : Form
    {
        private readonly RichTextBox richTextBoxError;

        public ErrorForm(Exception ex, Logger logger)
        {
            logger.Error(ex);

            Text = "Ошибка";
            ClientSize = new Size(460, 260);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            var textBoxMessage = new TextBox
            {
                Name = "textBoxMessage", Text = ex is ClientWebException webEx ? webEx.TextError : ex.Message,
                ReadOnly = true, Multiline = true,
                Location = new Point(12, 12), Size = new Size(436, 60)
            };
            richTextBoxError = new RichTextBox
            {
                Name = "richTextBoxError", ReadOnly = true, Location = new Point(12, 80), Size = new Size(436, 132)
            };
            // With DialogResult set, the button closes a form shown by ShowDialog without any
            // click handler.
            var buttonOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(373, 222), Size = new Size(75, 26) };
            Controls.AddRange(new Control[] { textBoxMessage, richTextBoxError, buttonOk });
            AcceptButton = buttonOk;
        }

        /// <summary>
        /// Replaces any text already in the box.
        /// </summary>
        protected void FillTextErrorRichBox(string text)
        {
            richTextBoxError.Text = text;
        }
    }
}
