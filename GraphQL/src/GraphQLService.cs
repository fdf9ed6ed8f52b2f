/*
 * Base for the GraphQL services: it owns one Queries built from the auth service and an address
 * provider, which subclasses use for their requests, and offers a connection check running a
 * minimal query.
 */
using AuthManager;
using GraphQL.Formatter;
using GraphQL.URL;
using Newtonsoft.Json;
using NLog;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace GraphQL
{
    public class GraphQLService
    {
        protected Queries _queries;
        IAddressProvider _urlProvider;
        protected GraphQLService(IAuthServiceVM authService, Logger logger) : this(authService, new GraphQlSettingsAddressProvider())
        {
            // Runs after the chained constructor has created Queries, so request logging goes
            // through the subclass's logger.
            _queries.ReInitLogger(logger);
        }
        public GraphQLService(IAuthServiceVM authService, IAddressProvider urlProvider)
        {
            _urlProvider = urlProvider;
            _queries = new Queries(authService, urlProvider);
        }

        public async Task<ConnectionResult> CheckConnection()
        {
            // Read outside the try, so a missing address faults the returned task instead of
            // giving a failed result.
            string address = _urlProvider.GetUrl();
            try
            {
                string response = await _queries.GetFreeBusyAsync(Enumerable.Empty<string>(),
                    DateTime.Now, DateTime.Now.AddHours(1));
                var root = JsonConvert.DeserializeObject<FreeBusyRoot>(response);
                if (root != null && root.Errors != null)
                    return new ConnectionResult(address, root.Errors.Select(a => a.Message));
                return new ConnectionResult(address, true);
            }
            catch 
            {
                // Any exception, including the one QueryAsync throws for GraphQL errors after its
                // retry, yields a failed result without the error text.
                return new ConnectionResult(address, false);
            }
        }
    }
}
