/*
 * Exception type adding no state; every constructor forwards its arguments to System.Exception,
 * letting callers catch this case by type.
 */
using System;

namespace AppV5FormatConverter.Exceptions
{
    class InstallationDirNotFoundException:Exception
    {
        public InstallationDirNotFoundException()
        {
        }
        public InstallationDirNotFoundException(string  message):base(message)
        { 
        }
        public InstallationDirNotFoundException(string message,Exception innerException):base(message,innerException)
        {
        }
        /// <summary>
        /// Restores an instance from serialized data through the base constructor.
        /// </summary>
        protected InstallationDirNotFoundException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        { }
    }
}
