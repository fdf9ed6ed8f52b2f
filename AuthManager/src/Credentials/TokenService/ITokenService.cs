/*
 * Per-user token holders, keyed also by the client id set through SetClientId.
 */
namespace AuthManager.Credentials.TokenService
{
    public interface ITokenService
    {
        TokensDataHolder Get(string userMail);

        void Save(string userMail, TokensDataHolder token);

        void InvalidateAccessToken(string userMail);

        void SetClientId(string clientId);
    }
}
