// Stand-in for the ZendeskApi_v2 client library: the request models that VALVINEX.Common.Adapters fills, with the
// service's JSON names.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ZendeskApi_v2.Models.Shared
{
    public class ZenFile
    {
        public string ContentType { get; set; }

        public string FileName { get; set; }

        public byte[] FileData { get; set; }
    }

    public class Upload
    {
        public string Token { get; set; }
    }
}

namespace ZendeskApi_v2.Models.Tickets
{
    public class Comment
    {
        [JsonProperty("body")]
        public string Body { get; set; }

        [JsonProperty("public")]
        public bool Public { get; set; }

        [JsonProperty("uploads")]
        public IList<string> Uploads { get; set; }
    }

    public class Requester
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("locale_id")]
        public long LocaleId { get; set; }
    }

    public class Ticket
    {
        [JsonProperty("subject")]
        public string Subject { get; set; }

        [JsonProperty("priority")]
        public string Priority { get; set; }

        [JsonProperty("comment")]
        public Comment Comment { get; set; }

        [JsonProperty("requester")]
        public Requester Requester { get; set; }
    }
}
