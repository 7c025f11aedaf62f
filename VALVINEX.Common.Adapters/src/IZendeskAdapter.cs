/*
 * Builds and submits a Zendesk support ticket in two steps that share state through instance
 * fields. CreateTicket validates the requester and ticket details and stores them, and each call
 * overwrites the previous values. PostTicket later reads those fields. If an attachment path was
 * stored, it uploads the zip file to get a token, then builds the ticket through
 * CreateTicketWithComments and sends it with the same API client. CreateTicket must therefore run
 * before PostTicket. Any failure during posting is rethrown as FailedCreateTicketException.
 */
using System;
using System.IO;
using System.Collections.Generic;

using ZendeskApi_v2;
using ZendeskApi_v2.Models.Shared;
using ZendeskApi_v2.Models.Tickets;

namespace VALVINEX.Common.Adapters
{
    /// <summary>Interface for Zendesk adapter</summary>
    public interface IZendeskAdapter
    {
        /// <summary>Create Ticket</summary>
        /// <param name="userName">Client's name</param>
        /// <param name="email">Client's e-mail</param>
        /// <param name="subject">Ticket's subject</param>
        /// <param name="message">Ticket's message</param>
        /// <param name="attachmentPath">Zip file path with report</param>
        void CreateTicket(string userName, string email, string subject, string message, string attachmentPath);

        /// <summary>Post Ticket</summary>
        void PostTicket();
    }

    /// <summary>Zendesk adapter</summary>
    public class ZendeskAdapter : IZendeskAdapter
    {
        #region Private fileds

        /// <summary>
        /// Created once in the constructor and reused by PostTicket for both the attachment upload
        /// and the ticket creation.
        /// </summary>
        private readonly ZendeskApi zendeskApi;

        /// <summary>
        /// Set by CreateTicket, falling back to the e-mail when no user name is given, so the
        /// requester always gets a non-empty name after CreateTicket has run.
        /// </summary>
        private string name;

        private string email;

        private string subject;

        private string attachmentPath;

        private string message;

        #endregion

        #region .ctor

        /// <summary>Constructor</summary>
        /// <param name="credentials">Credentials</param>
        public ZendeskAdapter(ZendeskCredentials credentials)
        {
            // Url and Login must be non-empty, otherwise construction fails before any API client
            // exists.
            if (string.IsNullOrEmpty(credentials.Url))
            {
                throw new ArgumentNullException(credentials.Url);
            }

            if (string.IsNullOrEmpty(credentials.Login))
            {
                throw new ArgumentNullException(credentials.Login);
            }

            // Either a password or a security token is enough; this fails only when both are null
            // or empty.
            if (string.IsNullOrEmpty(credentials.Password) && string.IsNullOrEmpty(credentials.SecurityToken))
            {
                throw new ArgumentNullException(
                    credentials.SecurityToken,
                    "Password and Security token are empty");
            }

            zendeskApi = new ZendeskApi(
                credentials.Url,
                credentials.Login,
                credentials.Password,
                credentials.SecurityToken,
                15000,
                "en-us");
        }

        #endregion

        /// <summary>Create Ticket</summary>
        /// <param name="userName">Client's name</param>
        /// <param name="userEmail">Client's e-mail</param>
        /// <param name="ticketSubject">Ticket's subject</param>
        /// <param name="ticketMessage">Ticket's message</param>
        /// <param name="ticketAttachmentPath">Zip file path with report</param>
        public void CreateTicket(string userName, string userEmail, string ticketSubject, string ticketMessage, string ticketAttachmentPath)
        {
            if (string.IsNullOrEmpty(userEmail))
            {
                throw new ArgumentNullException(userEmail);
            }

            if (string.IsNullOrEmpty(ticketSubject))
            {
                throw new ArgumentNullException(ticketSubject);
            }

            // The attachment is optional, so a null or empty path skips this check. A given path
            // must exist now, although the file is read only later in PostTicket.
            if (!string.IsNullOrEmpty(ticketAttachmentPath) && !File.Exists(ticketAttachmentPath))
            {
                throw new FileNotFoundException(ticketAttachmentPath);
            }

            email = userEmail;
            name = string.IsNullOrEmpty(userName) ? email : userName;
            subject = ticketSubject;
            // The message body is not validated and may be null or empty.
            message = ticketMessage;
            attachmentPath = ticketAttachmentPath;
        }

        /// <summary>Post Ticket</summary>
        public void PostTicket()
        {
            // Every failure here, including reading the file, the upload or the ticket call, is
            // wrapped with the original as inner exception and the stored e-mail in the message.
            try
            {
                var comment = new Comment
                                  {
                                      Body = message,
                                      Public = true
                                  };

                // add zip attach
                if (!string.IsNullOrEmpty(attachmentPath))
                {
                    // The file is read fully into memory and always labelled as a zip, whatever
                    // its contents.
                    var zenFile = new ZenFile
                                      {
                                          ContentType = "application/zip",
                                          FileName = Path.GetFileName(attachmentPath),
                                          FileData = File.ReadAllBytes(attachmentPath)
                                      };

                    // The upload returns a token; putting it in the comment's Uploads list ties
                    // the uploaded file to the ticket created below.
                    var upload = zendeskApi.Attachments.UploadAttachment(zenFile);
                    comment.Uploads = new List<string> { upload.Token };
                }

                // Uses the e-mail and subject stored by the latest CreateTicket call; the
                // requester name comes from the name field.
                var ticket = CreateTicketWithComments(email, subject, comment);
                zendeskApi.Tickets.CreateTicket(ticket);
            }
            catch (Exception exception)
            {
                throw new FailedCreateTicketException(
                    string.Format("Failed to create ticket for {0}", email),
                    exception);
            }
        }

        /// <summary>Create ticket with comments</summary>
        /// <param name="email">Client's email</param>
        /// <param name="subject">Ticket's subject</param>
        /// <param name="comment">Ticket's comment</param>
        /// <returns>Ticket</returns>
        private Ticket CreateTicketWithComments(string email, string subject, Comment comment)
        {
            const long LocaleIdEnUs = 1;

            // The requester name is set to the stored user name.
            var ticket = new Ticket
                            {
                                Subject = subject,
                                Priority = "normal",
                                Comment = comment,
                                Requester = new Requester
                                                {
                                                    Name = name,
                                                    Email = email,
                                                    LocaleId = LocaleIdEnUs
                                                }
                            };

            return ticket;
        }
    }
}
