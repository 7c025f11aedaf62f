using System.Collections.Generic;
using System.IO;
using ZetaLongPaths;
using ZetaLongPaths.Native;

namespace Tordadex.Sft.Helpers
{
    /// <summary>
    /// Opens files whose paths are too long for the usual file calls. The streams stay open until
    /// Dispose closes all of them.
    /// </summary>
    public static class LongPathFileReader
    {
        /// <summary>
        /// One list shared by all callers. A stream stays here after its caller disposes it, until
        /// Dispose runs.
        /// </summary>
        private static readonly List<Stream> streams = new List<Stream>();

        public static Stream OpenRead(string path)
        {
            return Open(path, FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
        }

        public static Stream Open(string path, FileMode mode, System.IO.FileAccess access, System.IO.FileShare share)
        {
            // Read and Write map bit by bit to generic rights, so ReadWrite requests both.
            var nativeAccess = (ZetaLongPaths.Native.FileAccess)0;
            if ((access & System.IO.FileAccess.Read) != 0)
                nativeAccess |= ZetaLongPaths.Native.FileAccess.GenericRead;
            if ((access & System.IO.FileAccess.Write) != 0)
                nativeAccess |= ZetaLongPaths.Native.FileAccess.GenericWrite;
            var handle = ZlpIOHelper.CreateFileHandle(path, (CreationDisposition)mode, nativeAccess, (ZetaLongPaths.Native.FileShare)share);
            var stream = new FileStream(handle, access);
            streams.Add(stream);
            return stream;
        }

        public static void Dispose()
        {
            // Disposing a stream that its caller already disposed has no further effect.
            foreach (var stream in streams)
                stream.Dispose();
            // Emptied so that streams closed here are not disposed again on the next call.
            streams.Clear();
        }
    }
}
