/*
 * Persists holders under string keys; Save returns the holder that callers cache.
 */
namespace AuthManager.Credentials.TokenStore
{
    public interface ITokenStore
    {
        TokensDataHolder Save(string storeKey, TokensDataHolder token);

        TokensDataHolder Load(string storeKey);
    }
}
