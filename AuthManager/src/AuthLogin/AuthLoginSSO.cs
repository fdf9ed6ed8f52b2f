/*
 * Gets tokens for a user's mail from the SSO endpoint and copies them, expiry included, into a
 * TokensDataHolder.
 */
using System.Threading.Tasks;
using AuthManager.Exceptions;
using AuthManager.WebClientAuth.SSO;

namespace AuthManager.AuthLogin
{
    internal class AuthLoginSSO : IAuthLogin
    {
        private readonly WebClientSSO _clientSso;

        public AuthLoginSSO(AuthServiceConfig config)
        {
            _clientSso = new WebClientSSO(config.UrlSSO, config.TimeoutSec,
                config.RetryAttempts);
        }

        public async Task<TokensDataHolder> GetToken(string userMail)
        {
            try
            {
                var body = await _clientSso.GetToken(userMail);
                return new TokensDataHolder
                {
                    AccessToken = body.AccessToken,
                    RefreshToken = body.RefreshToken,
                    Expiry = body.Expiry
                };
            }
            catch (AuthException e)
            {
                // An AuthException is rethrown with its message and status HttpErrorSso; other
                // exceptions pass through unchanged.
                throw AuthException.CreateHttpErrorSso(e);
            }
        }
    }
}
