/*
 * Thrown by RegistryParser.ParseRegFile when the first line is neither the REGEDIT4 header nor the
 * version 5.00 header; the reader is closed before the throw.
 */
using System;

namespace VALVINEX.Common.RegFileParser.Exceptions
{
    public class WrongRegistryEditorVersionException : Exception
    {
        public WrongRegistryEditorVersionException()
        {
        }

        public WrongRegistryEditorVersionException(string message)
            : base(message)
        {
        }

        public WrongRegistryEditorVersionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
