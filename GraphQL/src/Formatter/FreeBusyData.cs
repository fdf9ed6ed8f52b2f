/*
 * Shapes the free/busy response: an optional errors array beside data, which lists per-user
 * entries, each holding from/to intervals.
 */
using Newtonsoft.Json;

namespace GraphQL.Formatter
{
    public class FreeBusyRoot
    {
        [JsonProperty("errors")]
        public Error[] Errors { get; set; }

        [JsonProperty("data")]
        public FreeBusyData Data { get; set; }
    }

    public class FreeBusyData
    {
        /// <summary>
        /// Left null when the caller passes no addresses, since FreeBusyService then returns a new
        /// empty instance.
        /// </summary>
        [JsonProperty("freebusy")]
        public FreeBusyEntry[] FreeBusy { get; set; }
    }

    public class FreeBusyEntry
    {
        [JsonProperty("user")]
        public string User { get; set; }

        [JsonProperty("freebusy")]
        public FreeBusyInfo[] FreeBusy { get; set; }
    }

    public class FreeBusyInfo
    {
        [JsonProperty("from")]
        public System.DateTime From { get; set; }

        [JsonProperty("to")]
        public System.DateTime To { get; set; }
    }
}
