/*
 * Stateless exception type; each constructor hands its arguments to System.Exception so catch
 * blocks can single out this failure.
 */
using System;

namespace AppV5FormatConverter.Exceptions
{
    [Serializable()]
    class SequencerNotFoundException : Exception
    {
        public SequencerNotFoundException()
        {
        }
        public SequencerNotFoundException(string message) : base(message)
        {
        }
        public SequencerNotFoundException(string message, Exception innerException) : base(message, innerException)
        {
        }
        /// <summary>
        /// Used during deserialization: the base constructor restores message and inner exception
        /// from the stored data.
        /// </summary>
        protected SequencerNotFoundException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        { }
    }
}
