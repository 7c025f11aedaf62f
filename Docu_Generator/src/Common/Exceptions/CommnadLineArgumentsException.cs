using System;

namespace Docu_Generator.Common.Exceptions
{
    /// <summary>
    /// A wrong command line; the message tells the user what is wrong and how to call the program.
    /// </summary>
    public class CommnadLineArgumentsException : Exception
    {
        public CommnadLineArgumentsException(string message)
            : base(message)
        {
        }
    }
}
