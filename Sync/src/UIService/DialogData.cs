/*
 * Immutable pair made of a dialog's result status and the text it returned, both set in the
 * constructor.
 */
using CalDavSynchronizer.Ui;
using System.Windows.Forms;

namespace Sync.UIService
{
    public class DialogData
    {
        public readonly DialogResult ResultStatus;
        public readonly string ResultData;

        public DialogData(DialogResult dialogResult, string resultData)
        {
            ResultStatus = dialogResult;
            ResultData = resultData;
        }
    }
}
