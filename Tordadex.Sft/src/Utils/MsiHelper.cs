using System;
using System.Text;
using MSILayer;

namespace Tordadex.Sft.Utils
{
	/// <summary>
	/// The MSI helper.
	/// </summary>
	public class MsiHelper
	{
		/// <summary>
		/// The buffer size.
		/// </summary>
		private const uint BufSize = 0;

		/// <summary>
		/// Execute the specified database and query.
		/// </summary>
		/// <param name='hDatabase'>
		/// H database.
		/// </param>
		/// <param name='query'>
		/// Query.
		/// </param>
		public static MSIERROR ExecuteQuery(IntPtr hDatabase, string query)
		{
			try {
				MSIERROR status = MSIERROR.ERROR_FUNCTION_FAILED;

				// A database in the error state is not queried and FUNCTION_FAILED is returned
				// without opening a view.
				if (MSIDBSTATE.MSIDBSTATE_ERROR != MSIAPI.MsiGetDatabaseState(hDatabase)) {
					IntPtr hview;

					status = MSIAPI.MsiDatabaseOpenView(hDatabase, query, out hview);

					if (MSIERROR.ERROR_SUCCESS == status) {
						status = MSIAPI.MsiViewExecute(hview, IntPtr.Zero);

						if (MSIERROR.ERROR_SUCCESS != status) {
							// On execute failure the error is formatted and the execute status is
							// still returned to the caller.
							FormatError(query, new StringBuilder(), BufSize);
						}

						// The view handle is closed whether or not execution succeeded.
						MSIERROR closeStatus = MSIAPI.MsiCloseHandle(hview);

						if (MSIERROR.ERROR_SUCCESS != closeStatus) {
							FormatError(query, new StringBuilder(), BufSize);
						}
					}
					else {
						throw new ApplicationException(status.ToString());
					}
				}

				return status;
			}
			catch (OutOfMemoryException) {
				// Formats the last MSI error before rethrowing so the original exception still
				// reaches the caller.
				FormatError(query, new StringBuilder(), BufSize);
				throw;
			}
		}

		/// <summary>
		/// Formats the error.
		/// </summary>
		/// <param name='query'>
		/// Query.
		/// </param>
		/// <param name='sbResult'>
		/// Sb result.
		/// </param>
		/// <param name='bufSize'>
		/// Buf size.
		/// </param>
		private static MSIERROR FormatError(string query, StringBuilder sbResult, uint bufSize)
		{
			IntPtr hMemErrRec = MSIAPI.MsiGetLastErrorRecord();
			// With a zero starting size the first call reports the needed length as MORE_DATA; the
			// second call runs with that length plus one for the terminating null.
			MSIERROR status = MSIAPI.MsiFormatRecord(IntPtr.Zero, hMemErrRec, sbResult, ref bufSize);

			if (MSIERROR.ERROR_MORE_DATA == status) {
				bufSize += 1;
				sbResult.Capacity = (int)bufSize;

				status = MSIAPI.MsiFormatRecord(IntPtr.Zero, hMemErrRec, sbResult, ref bufSize);
			}

			return status;
		}
	}
}
