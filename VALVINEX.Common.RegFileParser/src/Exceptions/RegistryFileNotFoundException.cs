/*
 * Thrown by RegistryParser.ParseRegFile when the given path does not point to an existing file;
 * the constructors just pass message and inner exception to Exception.
 */
using System;

namespace VALVINEX.Common.RegFileParser.Exceptions
{
    public class RegistryFileNotFoundException : Exception
    {
        public RegistryFileNotFoundException()
        {
        }

        public RegistryFileNotFoundException(string message)
            : base(message)
        {
        }

        public RegistryFileNotFoundException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
