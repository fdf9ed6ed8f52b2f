/*
 * Access-token retrieval and invalidation without a mail argument.
 */
using System.Threading.Tasks;

namespace AuthManager
{
    public interface IAuthServiceVM
    {
        Task<string> GetAccessToken();

        void InvalidateAccessToken();
    }
}
