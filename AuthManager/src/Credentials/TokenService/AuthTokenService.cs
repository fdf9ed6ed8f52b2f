/*
 * Caches token holders per user in memory and mirrors every change to an ITokenStore. Keys combine
 * the current client id and the mail, so SetClientId switches all later reads and writes to a
 * different set of entries. Get fills the cache from the store. Save and InvalidateAccessToken
 * cache whatever holder the store's Save returns.
 */
using System.Collections.Concurrent;
using AuthManager.Credentials.TokenStore;
using NLog;

namespace AuthManager.Credentials.TokenService
{
    public class AuthTokenService : ITokenService
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private readonly ConcurrentDictionary<string, TokensDataHolder> _tokensDict;
        private readonly ITokenStore _store;
        private string _clientId = string.Empty;

        public AuthTokenService(ITokenStore store)
        {
            _tokensDict = new ConcurrentDictionary<string, TokensDataHolder>(1, 1);
            _store = store;
        }

        private string GetKey(string userMail)
        {
            // Client id "abc" and mail "u@x" give the key "abc_u@x"; before SetClientId runs, the
            // key is "_u@x".
            return _clientId + "_" + userMail;
        }

        public void SetClientId(string clientId)
        {
            _clientId = clientId;
        }

        public TokensDataHolder Get(string userMail)
        {
            if (Logger.IsDebugEnabled)
                Logger.Debug($"Поиск в диспетчере учетных данных токена для пользователя \"{userMail}\" " +
                             $"с client_id = \"{_clientId}\"");
            var key = GetKey(userMail);
            // Load runs before the lookup on every Get, but an existing cached entry is returned
            // in preference to its result.
            return _tokensDict.GetOrAdd(key, _store.Load(key));
        }

        public void Save(string userMail, TokensDataHolder token)
        {
            if (Logger.IsDebugEnabled)
                Logger.Debug($"Сохранение в диспетчере учетных данных токена для пользователя \"{userMail}\" " +
                             $"с client_id = \"{_clientId}\"");
            var storeKey = GetKey(userMail);
            _tokensDict.AddOrUpdate(
                storeKey,
                _store.Save(storeKey, token),
                (key, oldToken) => _store.Save(storeKey, token)
            );
        }

        public void InvalidateAccessToken(string userMail)
        {
            if (Logger.IsDebugEnabled)
                Logger.Debug($"Сброс в диспетчере учетных данных access-токена для пользователя \"{userMail}\" " +
                             $"с client_id = \"{_clientId}\". (refresh-токен остается прежним).");
            // Get runs first so that a holder kept only in the store is cached. The update branch
            // then rebuilds it through CreateNewBasedRefresh instead of writing an empty holder.
            Get(userMail);
            var storeKey = GetKey(userMail);
            _tokensDict.AddOrUpdate(
                storeKey,
                key => _store.Save(storeKey, new TokensDataHolder()),
                (key, oldToken) => _store.Save(storeKey, oldToken.CreateNewBasedRefresh())
            );
        }
    }
}
