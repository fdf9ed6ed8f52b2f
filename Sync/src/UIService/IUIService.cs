/*
 * Contract for user dialogs: most return the user's choice or input as a DialogResult, string or
 * DialogData, and CreateProgressBar supplies an IProgressBar for callers to update and close.
 */
using System;
using System.Windows.Forms;

namespace Sync.UIService
{
    public interface IUIService
    {
        void ShowErrorMessageDialog(string message);

        string ShowRenameForm(string name);

        DialogResult ShowCardDavExceptionDialog(Exception exception);

        DialogResult ShowCalDavExceptionDialog(Exception exception);

        IProgressBar CreateProgressBar();

        DialogData ShowCalDavPasswordDialog(string email, string password);
    }
}
