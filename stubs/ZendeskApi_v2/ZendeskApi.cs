// Stand-in for the ZendeskApi_v2 client library, which NuGet does not serve here. It holds only the members that
// VALVINEX.Common.Adapters calls and sends their real requests to the Zendesk REST API v2 at the given address.
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZendeskApi_v2.Models.Shared;
using ZendeskApi_v2.Models.Tickets;
using ZendeskApi_v2.Requests;

namespace ZendeskApi_v2
{
    /// <summary>A client of one Zendesk account.</summary>
    public class ZendeskApi
    {
        /// <param name="url">The account's address, e.g. "https://company.zendesk.com"; "/api/v2" is added when missing.</param>
        /// <param name="user">The agent's login (e-mail).</param>
        /// <param name="password">The password; used only when no API token is given.</param>
        /// <param name="apiToken">The API token.</param>
        /// <param name="timeout">The time-out of each request in milliseconds.</param>
        /// <param name="locale">The language of the service's answers, e.g. "en-us".</param>
        public ZendeskApi(string url, string user, string password, string apiToken, int timeout, string locale)
        {
            var connection = new ZendeskConnection(url, user, password, apiToken, timeout, locale);
            Tickets = new Tickets(connection);
            Attachments = new Attachments(connection);
        }

        public Tickets Tickets { get; private set; }

        public Attachments Attachments { get; private set; }
    }

    /// <summary>Sends the requests: Basic authentication, JSON answers; a non-2xx answer throws WebException.</summary>
    internal class ZendeskConnection
    {
        private static readonly JsonSerializerSettings JsonSettings =
            new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        private readonly string baseUrl;
        private readonly string authorization;
        private readonly int timeout;
        private readonly string locale;

        public ZendeskConnection(string url, string user, string password, string apiToken, int timeout, string locale)
        {
            baseUrl = url.TrimEnd('/');
            if (!baseUrl.EndsWith("/api/v2", StringComparison.OrdinalIgnoreCase))
            {
                baseUrl += "/api/v2";
            }

            // An API token signs in as "login/token:TOKEN", a password as "login:PASSWORD".
            var credentials = string.IsNullOrEmpty(apiToken) ? user + ":" + password : user + "/token:" + apiToken;
            authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials));
            this.timeout = timeout;
            this.locale = locale;
        }

        public JObject PostJson(string resource, object value)
        {
            var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value, JsonSettings));
            return Post(resource, "application/json", body);
        }

        public JObject Post(string resource, string contentType, byte[] body)
        {
            var request = (HttpWebRequest)WebRequest.Create(baseUrl + "/" + resource);
            request.Method = "POST";
            request.ContentType = contentType;
            request.Accept = "application/json";
            request.Headers[HttpRequestHeader.Authorization] = authorization;
            request.Headers[HttpRequestHeader.AcceptLanguage] = locale;
            request.Timeout = timeout;
            request.ReadWriteTimeout = timeout;
            request.ContentLength = body.Length;
            using (var stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }

            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return JObject.Parse(reader.ReadToEnd());
            }
        }
    }
}

namespace ZendeskApi_v2.Requests
{
    public class Attachments
    {
        private readonly ZendeskConnection connection;

        internal Attachments(ZendeskConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>Uploads a file; the answer's token links it to a ticket's comment.</summary>
        public Upload UploadAttachment(ZenFile file)
        {
            var answer = connection.Post("uploads.json?filename=" + Uri.EscapeDataString(file.FileName), file.ContentType, file.FileData);
            return new Upload { Token = (string)answer["upload"]["token"] };
        }
    }

    public class Tickets
    {
        private readonly ZendeskConnection connection;

        internal Tickets(ZendeskConnection connection)
        {
            this.connection = connection;
        }

        /// <summary>Creates the ticket on the service.</summary>
        public void CreateTicket(Ticket ticket)
        {
            connection.PostJson("tickets.json", new { ticket });
        }
    }
}
