// Stand-in for the Zendesk service, which cannot be had here: a small HTTP server on 127.0.0.1 that takes the two
// requests the feedback dialogs send through VALVINEX.Common.Adapters (a file upload, then a ticket that names the
// upload's token) and answers as the service does, refusing a login it does not know.
// As a program: mono ZendeskServer.exe PORT LOGIN TOKEN (Enter stops it); the caller's ZendeskCredentials then
// take "http://127.0.0.1:PORT/", LOGIN and TOKEN.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace ZendeskServer
{
    /// <summary>A ticket the server took, with the files of the uploads it named (file name, content).</summary>
    public class ReceivedTicket
    {
        public JObject Ticket { get; set; }

        public Dictionary<string, byte[]> Attachments { get; } = new Dictionary<string, byte[]>();
    }

    public class Server : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly List<string> acceptedAuthorizations = new List<string>();
        private readonly Dictionary<string, KeyValuePair<string, byte[]>> uploads = new Dictionary<string, KeyValuePair<string, byte[]>>();

        /// <param name="port">The port on 127.0.0.1; 0 takes a free one.</param>
        /// <param name="login">The one agent's login.</param>
        /// <param name="password">Its password, or null for none.</param>
        /// <param name="token">Its API token, or null for none.</param>
        public Server(int port, string login, string password, string token)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }

            if (!string.IsNullOrEmpty(password))
            {
                acceptedAuthorizations.Add(Basic(login + ":" + password));
            }

            if (!string.IsNullOrEmpty(token))
            {
                acceptedAuthorizations.Add(Basic(login + "/token:" + token));
            }

            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>The address to hand in as ZendeskCredentials.Url.</summary>
        public string Url { get; private set; }

        /// <summary>The tickets created so far.</summary>
        public List<ReceivedTicket> Tickets { get; } = new List<ReceivedTicket>();

        public static void Main(string[] args)
        {
            using (var server = new Server(int.Parse(args[0]), args[1], null, args[2]))
            {
                Console.WriteLine("Zendesk stand-in at " + server.Url);
                Console.ReadLine();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        private static string Basic(string credentials)
        {
            return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials));
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                int status;
                JObject answer;
                lock (Tickets)
                {
                    answer = Answer(context.Request, out status);
                }

                var body = Encoding.UTF8.GetBytes(answer.ToString());
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        private JObject Answer(HttpListenerRequest request, out int status)
        {
            byte[] body;
            using (var memory = new MemoryStream())
            {
                request.InputStream.CopyTo(memory);
                body = memory.ToArray();
            }

            if (!acceptedAuthorizations.Contains(request.Headers["Authorization"]))
            {
                status = 401;
                return new JObject { ["error"] = "Couldn't authenticate you" };
            }

            var path = request.Url.AbsolutePath;
            if (request.HttpMethod == "POST" && path == "/api/v2/uploads.json" && !string.IsNullOrEmpty(request.QueryString["filename"]))
            {
                var token = Guid.NewGuid().ToString("N");
                uploads[token] = new KeyValuePair<string, byte[]>(request.QueryString["filename"], body);
                status = 201;
                return new JObject
                {
                    ["upload"] = new JObject
                    {
                        ["token"] = token,
                        ["attachment"] = new JObject { ["file_name"] = request.QueryString["filename"], ["size"] = body.Length }
                    }
                };
            }

            if (request.HttpMethod == "POST" && path == "/api/v2/tickets.json")
            {
                var ticket = JObject.Parse(Encoding.UTF8.GetString(body))["ticket"] as JObject;
                // The only text checked is comment.body, so a ticket whose comment holds only
                // html_body is refused here with 422, while the service takes html_body as the
                // comment's text.
                if (ticket == null || string.IsNullOrWhiteSpace((string)ticket.SelectToken("comment.body")))
                {
                    status = 422;
                    return new JObject
                    {
                        ["error"] = "RecordInvalid",
                        ["description"] = "Record validation errors",
                        ["details"] = new JObject { ["base"] = new JArray(new JObject { ["description"] = "Description: cannot be blank" }) }
                    };
                }

                var received = new ReceivedTicket { Ticket = ticket };
                foreach (var token in ticket.SelectToken("comment.uploads") ?? new JArray())
                {
                    KeyValuePair<string, byte[]> upload;
                    if (uploads.TryGetValue((string)token, out upload))
                    {
                        received.Attachments[upload.Key] = upload.Value;
                    }
                }

                Tickets.Add(received);
                var created = (JObject)ticket.DeepClone();
                // Ids here are the count of tickets this server has taken, starting at 1 for each
                // run, whereas the service gives its own account-wide ids.
                created["id"] = Tickets.Count;
                created["status"] = "new";
                status = 201;
                return new JObject { ["ticket"] = created };
            }

            status = 404;
            return new JObject { ["error"] = "InvalidEndpoint", ["description"] = "Not found" };
        }
    }
}
