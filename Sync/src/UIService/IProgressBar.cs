/*
 * Contract for a progress display that takes a percentage and can be closed.
 */
using System.Windows.Forms;

namespace Sync.UIService
{
    public interface IProgressBar
    {
        void SetProgressValue(int percent);

        void Close();
    }
}
