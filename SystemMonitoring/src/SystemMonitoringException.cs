/*
 * Gives the program its own exception type; each constructor forwards the message, inner exception
 * or serialized state unchanged to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace SystemMonitoring
{
    public class SystemMonitoringException : Exception
    {
        public SystemMonitoringException()
        { }

        public SystemMonitoringException( string message ) : base( message )
        { }

        public SystemMonitoringException( string message, Exception inner ) : base( message, inner )
        { }

        /// <summary>
        /// Rebuilds an instance from serialized data.
        /// </summary>
        protected SystemMonitoringException( SerializationInfo info, StreamingContext context ) : base( info, context )
        { }
    }
}
