using System;

namespace VALVINEX.Common.Adapters
{
    /// <summary>Exception description for case then can not create ticket</summary>
    public class FailedCreateTicketException : Exception
    {
        /// <summary>Constructor</summary>
        /// <param name="message">Message</param>
        /// <param name="exception">Exception</param>
        public FailedCreateTicketException(string message, Exception exception)
            : base(message, exception)
        {
        }
    }
}
