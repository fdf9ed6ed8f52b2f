/*
 * Gets free/busy intervals for a set of addresses over a time window by lowercasing the addresses,
 * running the shared free/busy query and deserializing the reply.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AuthManager;
using GraphQL.Formatter;
using NLog;

namespace GraphQL
{
    public class FreeBusyService : GraphQLService
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public FreeBusyService(IAuthServiceVM authService) : base(authService, Logger)
        {
        }

        public async Task<FreeBusyData> GetFreeBusyDataAsync(IEnumerable<string> addresses, System.DateTime start, System.DateTime end)
        {
            // No addresses means no request; the empty result has a null FreeBusy array.
            if (!addresses.Any())
                return new FreeBusyData();
            
            // Deferred; the lowercasing runs when the query builder joins the list.
            var loweredAddresses = addresses.Select(a => a.ToLower());
            string jsonBody = await _queries.GetFreeBusyAsync(loweredAddresses, start, end);
            FreeBusyDataSerializer dataSerializer = new FreeBusyDataSerializer();
            FreeBusyRoot data = dataSerializer.GetFreeBusyFromJson(jsonBody);
            return data.Data;
        }
    }
}
