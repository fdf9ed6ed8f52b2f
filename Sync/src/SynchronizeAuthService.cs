/*
 * Lets the CalDAV data-access layer's synchronous IAuthService obtain access tokens by blocking on
 * AuthServiceVM's asynchronous token call until it completes.
 */
using AuthManager;
using CalDavSynchronizer.DataAccess;
using Configuration;
using GraphQL.Formatter;
using Microsoft.VisualStudio.Threading;
using NLog;
using System.Net.Http;

namespace Sync
{
    class SynchronizeAuthService: CalDavSynchronizer.DataAccess.IAuthService
    {
        private IAuthServiceVM _authServiceVM;
        public SynchronizeAuthService()
        {
            _authServiceVM = new AuthServiceVM();
        }
        
        public string GetAccessToken()
        {
            return _authServiceVM.GetAccessToken().GetAwaiter().GetResult();
        }
    }
}
