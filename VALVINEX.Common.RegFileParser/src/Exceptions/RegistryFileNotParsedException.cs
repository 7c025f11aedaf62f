/*
 * Wraps any exception raised while RegistryParser.ParseRegFile reads the lines after the header or
 * builds its entries, keeping the original failure as the inner exception.
 */
using System;

namespace VALVINEX.Common.RegFileParser.Exceptions
{
    public class RegistryFileNotParsedException : Exception
    {
        public RegistryFileNotParsedException()
        {
        }

        public RegistryFileNotParsedException(string message)
            : base(message)
        {
        }

        public RegistryFileNotParsedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
