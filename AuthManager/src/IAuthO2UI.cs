/*
 * AuthLoginO2 awaits Start, aborts login on false, then calls TryToClose.
 */
using System.Threading;
using System.Threading.Tasks;

namespace AuthManager
{
    public interface IAuthO2UI
    {
        Task<bool> Start(CancellationTokenSource cancellationTokenSource);

        void TryToClose();
    }
}
