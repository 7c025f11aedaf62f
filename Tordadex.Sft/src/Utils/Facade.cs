using System;
using MSILayer;

namespace Tordadex.Sft.Utils
{
	/// <summary>
	/// Represents a MsiProductFacade aspect.
	/// </summary>
	public class Facade : IDisposable
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Tordadex.Sft.Utils.Facade"/> class.
		/// </summary>
		/// <param name='file'>
		/// The file name.
		/// </param>
		public Facade(string file)
		{
			IntPtr m_Handle;

			// Open Msi package file
			const int MSIDBOPEN_TRANSACT = 1;

			// Transacted mode: changes reach the file only when Dispose commits them.
			MSIERROR err = MSIAPI.MsiOpenDatabase(file, MSIDBOPEN_TRANSACT, out m_Handle);
			if (MSIERROR.ERROR_SUCCESS != err) {
				// The handle is not stored on failure, so Dispose has nothing valid to commit or
				// close.
				throw new ApplicationException(string.Format("Failed to open target msi file: '{0}'", file));
			}

			Handle = m_Handle;
		}

		/// <summary>
		/// Gets the handle.
		/// </summary>
		/// <value>
		/// The handle.
		/// </value>
		public IntPtr Handle{ get; private set; }

		/// <summary>
		/// Releases all resources used by this <see cref="Tordadex.Sft.Utils.Facade"/> object.
		/// </summary>
		public void Dispose()
		{
			// Commit must come before close; closing first would discard all pending changes.
			MSIAPI.MsiDatabaseCommit(Handle);
			MSIAPI.MsiCloseHandle(Handle);
		}
	}
}
