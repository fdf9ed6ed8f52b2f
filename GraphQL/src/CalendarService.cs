/*
 * Fetches a calendar's owner: GetCalendarOwner runs the shared calendar request through the base
 * class's Queries, deserializes the JSON into the DataResponse tree and returns its owner node.
 */
using System.Threading.Tasks;
using AuthManager;
using GraphQL.Formatter;
using Newtonsoft.Json;
using NLog;

namespace GraphQL
{
    public class CalendarService : GraphQLService
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public CalendarService(IAuthServiceVM authService) : base(authService, Logger)
        {
        }

        private async Task<DataResponse> GetCalendarData(string calendarId)
        {
            string jsonBody = await _queries.GetCalendarOwnerAsync(calendarId);

            return JsonConvert.DeserializeObject<DataResponse>(jsonBody);
        }

        public async Task<Owner> GetCalendarOwner(string calendarId)
        {
            // Assumes the response holds data.calendar; a missing level makes this chain of
            // dereferences throw.
            return (await GetCalendarData(calendarId)).Data.Calendar.Owner;
        }
    }
}
