using System.Threading.Tasks;

namespace AuthManager.AuthActions
{
    /// <summary>
    /// Обновление access_token с помощью refresh_token
    /// </summary>
    public interface IAuthUpdate
    {
        /// <summary>
        /// Получить TokensDataHolder с обновленным access-токеном по refresh-токену
        /// </summary>
        Task<TokensDataHolder> GetToken(string refreshToken);
    }
}
