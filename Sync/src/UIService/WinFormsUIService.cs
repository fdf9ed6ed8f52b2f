/*
 * Implements IUIService with message boxes and the add-in's own InputForm and ProgressForm. Each
 * dialog blocks until it is answered, except CreateProgressBar. That one shows its form
 * modelessly, hands it back as the progress sink and leaves it open for the caller. Both sync
 * exception dialogs share one OK/Cancel box that differs only in its first line.
 */
using System;
using System.Windows.Forms;

namespace Sync.UIService
{
    /// <summary>
    /// The dialogs of the add-in as Windows Forms windows and message boxes.
    /// </summary>
    public class WinFormsUIService : IUIService
    {
        public void ShowErrorMessageDialog(string message)
        {
            MessageBox.Show(message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Cancel keeps the name given.
        /// </summary>
        public string ShowRenameForm(string name)
        {
            using (var form = new InputForm("Название папки", "Название папки календаря в Outlook:", name, false))
                return form.ShowDialog() == DialogResult.OK ? form.Value : name;
        }

        public DialogResult ShowCardDavExceptionDialog(Exception exception)
            => ShowRetryDialog("Не удалось синхронизировать папки контактов", exception);

        public DialogResult ShowCalDavExceptionDialog(Exception exception)
            => ShowRetryDialog("Не удалось синхронизировать папки календарей", exception);

        public IProgressBar CreateProgressBar()
        {
            var progressForm = new ProgressForm();
            progressForm.Show();
            return progressForm;
        }

        public DialogData ShowCalDavPasswordDialog(string email, string password)
        {
            using (var form = new InputForm("Пароль CalDAV", $"Пароль учетной записи {email} для календарей (CalDAV):", password, true))
                return new DialogData(form.ShowDialog(), form.Value);
        }

        /// <summary>
        /// OK means retry.
        /// </summary>
        private static DialogResult ShowRetryDialog(string message, Exception exception)
        {
            return MessageBox.Show($"{message}:\r\n{exception.Message}\r\n\r\nНажмите OK, чтобы повторить.",
                "Ошибка синхронизации", MessageBoxButtons.OKCancel, MessageBoxIcon.Error);
        }
    }
}
