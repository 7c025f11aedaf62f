using System;
using System.IO;
using System.Net;
using VALVINEX.Common.Adapters;
using Xunit;

namespace Tests.Feedback
{
    public class ZendeskAdapterTests : IDisposable
    {
        private const string Login = "agent@example.com";
        private const string Token = "api-token";
        /// <summary>
        /// A local server on port 0, which accepts the login with the token and no password.
        /// </summary>
        private readonly ZendeskServer.Server server = new ZendeskServer.Server(0, Login, null, Token);
        /// <summary>
        /// A unique name for each test; Dispose deletes the file.
        /// </summary>
        private readonly string zip = Path.Combine(Path.GetTempPath(), "App_CrashReport_" + Guid.NewGuid().ToString("N") + ".zip");

        public ZendeskAdapterTests()
        {
            File.WriteAllBytes(zip, new byte[] { 0x50, 0x4B, 5, 6, 1, 2, 3 });
        }

        public void Dispose()
        {
            server.Dispose();
            File.Delete(zip);
        }

        [Fact]
        public void PostTicket_UploadsTheZipAndCreatesTheTicketWithIt()
        {
            var adapter = new ZendeskAdapter(new ZendeskCredentials(server.Url, Login, null, Token));
            // The subject keeps its {0}, so it is not used as a format string.
            adapter.CreateTicket("Jane", "jane@example.com", "Crash {0}", "It broke", zip);
            adapter.PostTicket();

            var received = Assert.Single(server.Tickets);
            Assert.Equal("Crash {0}", (string)received.Ticket["subject"]);
            Assert.Equal("It broke", (string)received.Ticket["comment"]["body"]);
            Assert.Equal("jane@example.com", (string)received.Ticket["requester"]["email"]);
            Assert.Equal("Jane", (string)received.Ticket["requester"]["name"]);
            // The attachment is stored under the zip's file name with its exact bytes.
            Assert.Equal(File.ReadAllBytes(zip), received.Attachments[Path.GetFileName(zip)]);
        }

        [Fact]
        public void PostTicket_RefusedLoginGivesFailedCreateTicketException()
        {
            // A password the server refuses, and no token.
            var adapter = new ZendeskAdapter(new ZendeskCredentials(server.Url, Login, "wrong password", null));
            adapter.CreateTicket("Jane", "jane@example.com", "Crash", "It broke", zip);

            var error = Assert.Throws<FailedCreateTicketException>(() => adapter.PostTicket());
            // The WebException is kept as the inner exception, so the HTTP status can be read from
            // its response.
            Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)Assert.IsType<WebException>(error.InnerException).Response).StatusCode);
            // A refused login creates no ticket.
            Assert.Empty(server.Tickets);
        }

        [Fact]
        public void CreateTicket_RejectsMissingFieldsAndAttachment()
        {
            // An empty password together with an empty token is rejected; either one alone is
            // accepted.
            Assert.Throws<ArgumentNullException>(() => new ZendeskAdapter(new ZendeskCredentials(server.Url, Login, "", "")));
            var adapter = new ZendeskAdapter(new ZendeskCredentials(server.Url, Login, null, Token));
            // An empty email counts as missing, as a null subject does.
            Assert.Throws<ArgumentNullException>(() => adapter.CreateTicket("Jane", "", "Crash", "It broke", zip));
            Assert.Throws<ArgumentNullException>(() => adapter.CreateTicket("Jane", "jane@example.com", null, "It broke", zip));
            // The attachment must exist when the ticket is created.
            Assert.Throws<FileNotFoundException>(() => adapter.CreateTicket("Jane", "jane@example.com", "Crash", "It broke", zip + ".missing"));
        }
    }
}
