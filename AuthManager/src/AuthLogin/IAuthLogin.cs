using System.Threading.Tasks;

namespace AuthManager.AuthLogin
{
    /// <summary>
    /// Авторизация в браузере или через SSO
    /// </summary>
    public interface IAuthLogin
    {
        /// <summary>
        /// Получить в ответ TokensDataHolder с актуальным access-токеном, refresh-токеном и временем
        /// экспирации access-токена
        /// </summary>
        Task<TokensDataHolder> GetToken(string userMail);
    }
}
