using System;

namespace Tordadex.MsiEditor.Exceptions
{
    /// <summary>
    /// A package could not be read, changed or written.
    /// </summary>
    public class MsiException : Exception
    {
        public MsiException(string message)
            : base(message)
        {
        }

        public MsiException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// A transform could not be applied to the package.
    /// </summary>
    public class MsiApplyTransformException : MsiException
    {
        public MsiApplyTransformException(string message)
            : base(message)
        {
        }
    }

    /// <summary>
    /// The package file could not be written, e.g. it is opened read-only or locked.
    /// </summary>
    public class MsiOriginalFileIOException : MsiException
    {
        public MsiOriginalFileIOException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
