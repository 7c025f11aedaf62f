using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using MSILayer;

namespace Tordadex.Sft.Utils
{
	/// <summary>
	/// Represents a MSI aspect.
	/// </summary>
	public class MSIAPI
	{
		#region DLL Imports

		/// <remarks>
		/// The properties held by the MSI API belong to several different value types, such as records, 
		/// handles, strings and integers. It is necessary to employ distinct functions for querying and 
		/// modifying values of these various types.
		/// </remarks>
		
		/// <summary>
		/// To gain access to the information stored in an MSI package, the database that is part of it must first be
		/// opened. This is achieved by calling the MsiOpenDatabase() function
		/// </summary>
		[DllImport("msi.dll")]
		public static extern MSIERROR MsiOpenDatabase(string szDatabasePath, int szPersist, out IntPtr phDatabase);

		///<summary>
		/// Retreives the current "state" of the database.  A database can be in one of
		/// three states, read, write, or error.	
		///</summary>
		[DllImport("msi.dll")]
		public static extern MSIDBSTATE MsiGetDatabaseState(IntPtr hDatabase);

		///<summary>
		/// Once the database handle has been obtained, execute SQL statements of various types 
		/// (such as SELECT, INSERT, UPDATE...) on the package. To do this, first open what MSI's 
		/// documentation terms a "view" using the following function;
		///</summary>
		[DllImport("msi.dll")]
		public static extern MSIERROR MsiDatabaseOpenView(IntPtr hDatabase, string szQuery, out IntPtr phView);

		///<summary>
		/// Once the handle to a view has been obtained, execute the view using the following function
		///</summary>
		[DllImport("msi.dll")]
		public static extern MSIERROR MsiViewExecute(IntPtr hView, IntPtr hRecord);

		///<summary>
		/// In the case of a SELECT statement, an additional step is required. The query results are 
		///	returned a row at a time using the MsiViewFetch() function which has the following definition
		///</summary>
		[DllImport("msi.dll")]
		public static extern MSIERROR MsiViewFetch(IntPtr hView, ref IntPtr hRecord);

		///<summary>
		///	Adjusts the data associated with a view by performing one of several the actions.
		///</summary>
		[DllImport("msi.dll")]
		public static extern MSIDBERROR MsiViewModify(IntPtr hView, MSIMODIFY eModifyMode, IntPtr hRecord);

		///<summary>
		///	Creates a handle for a new record object that contains a specified count of fields. 
		///	This can then either be used to supply parameter data for a parameterized query run using 
		///	the MsiViewExecute function, to insert a record into a database table using MsiViewModify with 
		///	the MSIMODIFY_INSERT parameter, updating an existing one in the database using MsiViewModify with 
		///	MSIMODIFY_UPDATE, or deletes a matching record from a database with MsiViewModify with MSIMODIFY_DELETE.
		///</summary>
		[DllImport("msi.dll")]
		public static extern IntPtr MsiCreateRecord(uint cParams);

		///<summary>
		///	Gets the number of fields in a record. You can use this function to determine the number of items 
		///	in the query result record and the number of parameters in the query parameter record.
		///</summary>
		[DllImport("msi.dll")]
		public static extern uint MsiRecordGetFieldCount(IntPtr hRecord);

		///<summary>
		///	Returns the number of bytes in a field of a record as a UINT value.  
		///</summary>
		[DllImport("msi.dll")]
		public static extern uint MsiRecordDataSize(IntPtr hRecord, uint iField);

		///<summary>
		///	Gets an integer value from a field in a record
		///</summary>
		[DllImport("msi.dll")]
		public static extern int MsiRecordGetInteger(IntPtr hRecord, uint iField);

		///<summary>
		///	Sets an integer value of a field of a record.
		///</summary>
		[DllImport("msi.dll")]
		public static extern int MsiRecordSetInteger(IntPtr hRecord, uint iField, int iValue);

		///<summary>
		///	Copies a string value from a field in a record into a buffer.
		///<remarks>
		/// The function returns the following values: 
		/// ERROR_SUCCESS - The function was successful. 
		/// ERROR_MORE_DATA - The returned value exceeded the buffer. The buffer contains as much 
		/// of the value as fits, and the count is adjusted to the size of the requested string, 
		/// not counting the terminating null character. If the buffer was too small, add one to
		/// that reported length (to indicate the terminating null character). The return string is 
		/// truncated to the buffer size. ERROR_INVALID_HANDLE - The record handle is invalid. 
		/// ERROR_INVALID_PARAMETER - The szValueBuf parameter is invalid. 
		/// E_POINTER - The pcchValueBuf parameter is invalid.
		/// </remarks>
		///</summary>
		[DllImport("msi.dll")]
		public static extern MSIERROR MsiRecordGetString(IntPtr record, uint field, StringBuilder szValueBuf, ref uint pcchValueBuf);

		///<summary>
		/// Sets the string value of a field in a record. 
		///</summary>
		[DllImport("msi.dll")]
		public static extern MSIERROR MsiRecordSetString(IntPtr record, uint field, String szValue);

		///<summary>
		/// Closes an open view. Call this when the data in the view is no longer needed. 
		///</summary>
		[DllImport("msi.dll")]
		public static extern MSIERROR MsiViewClose(IntPtr hView);

		///<summary>
		/// Returns extended error information if an error occurs.
		///</summary>
		[DllImport("msi.dll")]
		public static extern MSIERROR MsiViewGetError(IntPtr hView, [Out] StringBuilder szColumnNameBuffer, ref uint pcchBuf);

		///<summary>
		/// Returns an error handle that can be used to extract additional information about the error that occurred. 
		///</summary>
		[DllImport("msi.dll")]
		public static extern IntPtr MsiGetLastErrorRecord();

		///<summary>
		///	Persists all changed information in a database to disk.
		///</summary>
		[DllImport("msi.dll")]
		public static extern MSIERROR MsiDatabaseCommit(IntPtr hDatabase);

		///<summary>
		///	Closes an open object handle.  Returns zero if the handle was closed, or a nonzero value.
		///</summary>
		[DllImport("msi.dll")]
		public static extern MSIERROR MsiCloseHandle(IntPtr hAny);

		///<summary>
		///	Computes a cryptographic hash on the contents of the file
		///</summary>
		[DllImport("msi.dll")]
		public static extern MSIERROR MsiGetFileHash(string szFilePath, UInt32 dwOptions, ref MSIFILEHASHINFO pHash);

		///<summary>
		///	Provides property substitution within template strings based upon the properties 
		///	defined in a supplied record.  
		///</summary>
		[DllImport("msi.dll")]
		public static extern MSIERROR MsiFormatRecord(IntPtr hInstall, IntPtr hRecord, StringBuilder szResultBuf, ref uint pcchResultBuf);

		///<summary>
		///	Copies the contents of an external file into a Storage table
		///</summary>
		[DllImport("msi.dll")]
		public static extern MSIERROR MsiRecordSetStream(IntPtr hRecord, uint iField, String szFilePath);
       
		///<summary>
		///	Gets a handle that can be used to view or modify information in _SummaryInformation of 
		///	database.  The handle returned is actually a database handle with the same attributes as 
		///	_SummaryInformation.   This allows Get/Set and view execution operations on 
		///	_SummaryInformation without having to know how to specify a file path.
		///</summary>
		[DllImport("msi.dll")]
		public static extern MSIERROR MsiGetSummaryInformation(IntPtr hDatabase, String szDatabasePath, uint uiUpdateCount, out IntPtr phSummaryInfo);
 
		///<summary>
		///	Sets the value of a property in the Summary Information stream.  Internally, SUMMARY 
		///	INFO streams use their own unique token to identify property types.  This function allows 
		///	you to supply data of different types rather than limiting the set of values available 
		///	to string properties.
		///</summary>
		[DllImport("msi.dll")]
		public static extern MSIERROR MsiSummaryInfoSetProperty(IntPtr hSummaryInfo, uint uiProperty, uint uiDataType, int iValue, FILETIME pftValue, String szValue);

		///<summary>
		/// Persists a property which was being read/written via MsiSummaryInfoSetProperty
		///</summary>
		[DllImport("msi.dll")]
		public static extern MSIERROR MsiSummaryInfoPersist(IntPtr hSummaryInfo);

		///<summary>
		///	Parses a shortcut and determines the component and feature identification strings for the shortcut.
		///</summary>
		[DllImport("msi.dll")]
		public static extern MSIERROR MsiGetShortcutTarget(String szShortcutTarget, [Out] char[] szProductCode, [Out] char[] szFeatureId, [Out] char[] szComponentCode);

		///<summary>
		///	Returns the full path of a component of a product that is installed or is advertised by using 
		///	the Microsoft Installer (MSI) advertising mechanism.  This function does not apply to the 
		///	directories corresponding to certain folders, such as My Documents or My Network Places.
		///</summary>
		[DllImport("msi.dll")]
		public static extern uint MsiGetComponentPath(string szProduct, string szComponent, [Out] char[] lpPathBuf, ref int pcchBuf);

		///<summary>
		///	Returns product information for advertised and installed products.  This function returns 
		///	only information that can be stored in a string, not applicable to binary or integral data 
		///	types.
		///</summary>
		[DllImport("msi.dll")]
		public static extern MSIERROR MsiGetProductInfo(String szProduct, String szProperty, [Out] StringBuilder lpValueBuf, ref int pcchValueBuf);

		///<summary>
		///	Given the name of a Directory table entry the path to the source media is returned.
		///</summary>
		[DllImport("msi.dll")]
		public static extern MSIERROR MsiGetSourcePath(IntPtr hInstall, String szFolder, [Out] StringBuilder szPathBuf, ref uint pcchPathBuf);

		///<summary>
		///	This function is used to create a handle to a product that is being installed so that properties
		///	of the product you are installing may be read or modified.
		///</summary>
		[DllImport("msi.dll")]
		public static extern MSIERROR MsiOpenPackage(String szProduct, out IntPtr hProduct);

		///<summary>
		///	Applies a transform, or a patch to a database.
		///</summary>
		[DllImport("msi.dll")]

		public static extern MSIERROR MsiDatabaseApplyTransform(IntPtr hDatabase, string szTransformFile, int iErrorConditions);

		///<summary>
		///	Parses a shortcut and fills buffers with the product code, feature id and component code of its target.
		///</summary>
		[DllImport("msi.dll", EntryPoint = "MsiGetShortcutTarget", CharSet = CharSet.Auto)]
		public static extern int MsiGetShortcutTarget(string targetFile, StringBuilder productCode, StringBuilder featureId, StringBuilder componentCode);

		///<summary>
		///	Fills a buffer with the full path of a component of a product and returns its install state.
		///</summary>
		[DllImport("msi.dll", EntryPoint = "MsiGetComponentPath", CharSet = CharSet.Auto)]
		public static extern InstallState MsiGetComponentPath(string productCode, string componentCode, StringBuilder componentPath, ref int componentPathBufferSize);

		#endregion
	}

	/// <summary>
	/// Represents a FILETIME aspect.
	/// </summary>
	public class FILETIME
	{
	}
}
