// Stand-in for the ZetaLongPaths library (long-path file access on Windows), which NuGet does not serve here.
// It holds only the members that the suite calls and does their work through System.IO.
using System.IO;
using Microsoft.Win32.SafeHandles;

namespace ZetaLongPaths.Native
{
    public enum CreationDisposition : uint
    {
        New = 1,
        CreateAlways = 2,
        OpenExisting = 3,
        OpenAlways = 4,
        TruncateExisting = 5
    }

    public enum FileAccess : uint
    {
        GenericRead = 0x80000000,
        GenericWrite = 0x40000000,
        GenericExecute = 0x20000000,
        GenericAll = 0x10000000
    }

    public enum FileShare : uint
    {
        None = 0,
        Read = 1,
        Write = 2,
        Delete = 4
    }
}

namespace ZetaLongPaths
{
    public static class ZlpIOHelper
    {
        public static bool FileExists(string filePath)
        {
            return File.Exists(filePath);
        }

        public static bool DirectoryExists(string directoryPath)
        {
            return Directory.Exists(directoryPath);
        }

        public static void CreateDirectory(string directoryPath)
        {
            Directory.CreateDirectory(directoryPath);
        }

        public static void DeleteFile(string filePath)
        {
            if (File.Exists(filePath))
                File.Delete(filePath);
        }

        public static void CopyFile(string sourceFilePath, string destinationFilePath, bool overwriteExisting)
        {
            File.Copy(sourceFilePath, destinationFilePath, overwriteExisting);
        }

        /// <summary>
        /// Opens the file and hands its handle to the caller, who owns and closes it.
        /// </summary>
        public static SafeFileHandle CreateFileHandle(string filePath, Native.CreationDisposition creationDisposition,
            Native.FileAccess fileAccess, Native.FileShare fileShare)
        {
            var access = (System.IO.FileAccess)0;
            if ((fileAccess & (Native.FileAccess.GenericRead | Native.FileAccess.GenericAll)) != 0)
                access |= System.IO.FileAccess.Read;
            if ((fileAccess & (Native.FileAccess.GenericWrite | Native.FileAccess.GenericAll)) != 0)
                access |= System.IO.FileAccess.Write;
            // With GenericExecute alone, or no access flag, the file opens for reading here. The
            // native CreateFile that the library wraps asks for exactly the access it is given.
            var stream = new FileStream(filePath, (FileMode)creationDisposition, access == 0 ? System.IO.FileAccess.Read : access,
                (System.IO.FileShare)fileShare);
            // The handle outlives this stream object: the caller wraps it in a stream of its own.
            System.GC.SuppressFinalize(stream);
            return stream.SafeFileHandle;
        }
    }

    public static class ZlpPathHelper
    {
        public static string Combine(string path1, string path2)
        {
            return Path.Combine(path1, path2);
        }

        public static string GetDirectoryPathNameFromFilePath(string filePath)
        {
            return Path.GetDirectoryName(filePath);
        }
    }

    public class ZlpFileInfo
    {
        public ZlpFileInfo(string path)
        {
            FullName = path;
        }

        public string FullName { get; private set; }

        public void CopyTo(string destinationFilePath, bool overwriteExisting)
        {
            File.Copy(FullName, destinationFilePath, overwriteExisting);
        }
    }

    public class ZlpDirectoryInfo
    {
        public ZlpDirectoryInfo(string path)
        {
            FullName = path;
        }

        public string FullName { get; private set; }

        public void Create()
        {
            Directory.CreateDirectory(FullName);
        }
    }
}
