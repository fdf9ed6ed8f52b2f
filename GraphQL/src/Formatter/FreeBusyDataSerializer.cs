/*
 * Wraps Json.NET deserialization of a free/busy response into the FreeBusyRoot tree and keeps no
 * state.
 */
using Newtonsoft.Json;

namespace GraphQL.Formatter
{
    public class FreeBusyDataSerializer
    {   
        public FreeBusyRoot GetFreeBusyFromJson(string jsonString)
        {
            return JsonConvert.DeserializeObject<FreeBusyRoot>(jsonString);
        }
    }
}
