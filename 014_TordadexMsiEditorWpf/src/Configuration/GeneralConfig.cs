using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Tordadex.MsiEditor.Wpf.Configuration
{
    /// <summary>
    /// Settings of the editor.
    /// </summary>
    public static partial class GeneralConfig
    {
        private static Mutex documentMutex;

        /// <summary>
        /// Moves this editor's lock to a document: a package path, or "transform|package". The
        /// named mutex of the new document is held before the old one is let go. Returns false,
        /// keeping the old lock, when another editor holds the new document; null keeps the lock
        /// as it is.
        /// </summary>
        public static bool ChangeMutex(string documentName)
        {
            if (documentName == null)
            {
                return true;
            }

            bool createdNew;
            var mutex = new Mutex(false, MutexName(documentName), out createdNew);
            if (!createdNew)
            {
                mutex.Dispose();
                return false;
            }

            if (documentMutex != null)
            {
                documentMutex.Dispose();
            }

            documentMutex = mutex;
            return true;
        }

        /// <summary>
        /// Paths may hold '\', which a mutex name may not, and be longer than one: the name is a
        /// hash of the upper-case document name.
        /// </summary>
        private static string MutexName(string documentName)
        {
            using (var sha = SHA1.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(documentName.ToUpperInvariant()));
                return "Tordadex.MsiEditor." + BitConverter.ToString(hash).Replace("-", string.Empty);
            }
        }
    }
}
