using Newtonsoft.Json;

namespace GraphQL.Formatter
{
    public class FreeBusyDataSerializer
    {   
        /// <summary>
        /// Returns null for an empty or whitespace-only string.
        /// </summary>
        public FreeBusyRoot GetFreeBusyFromJson(string jsonString)
        {
            FreeBusyRoot freeBusyRoot = JsonConvert.DeserializeObject<FreeBusyRoot>(jsonString);
            return freeBusyRoot;
        }
    }
}
