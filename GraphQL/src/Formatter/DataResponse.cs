/*
 * Mirrors the part of the calendar query's JSON that the code reads: data, then calendar with its
 * uid and owner, then the owner's email and name.
 */
using Newtonsoft.Json;

namespace GraphQL.Formatter
{
    public class DataResponse
    {
        /// <summary>
        /// The JsonProperty attribute lets Json.NET fill these private setters.
        /// </summary>
        [JsonProperty("data")]
        public Data Data { get; private set; }
    }

    public class Data
    {
        [JsonProperty("calendar")]
        public Calendar Calendar { get; private set; }
    }

    public class Calendar
    {
        [JsonProperty("uid")]
        public string Id { get; private set; }

        [JsonProperty("owner")]
        public Owner Owner { get; private set; }
    }

    public class Owner
    {
        [JsonProperty("email")]
        public string Email { get; private set; }

        [JsonProperty("name")]
        public string Name { get; private set; }
    }
}
