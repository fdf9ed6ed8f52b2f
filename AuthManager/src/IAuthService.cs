using System.Threading.Tasks;

namespace AuthManager
{
    public interface IAuthService
    {
        /// <summary>
        /// Returns an access token for the given user mail.
        /// </summary>
        Task<string> GetAccessToken(string userMail);

        /// <summary>
        /// Drops only the user's access token; the refresh token is kept so a later request can
        /// renew it.
        /// </summary>
        void InvalidateAccessToken(string userMail);

        /// <summary>
        /// Заменить параметр конфигурации и перезапустить
        /// </summary>
        void ResetConfig(AuthServiceConfig config);
    }
}
