using System;
using System.Linq;

namespace Tordadex.Sft.Process
{
	/// <summary>
	/// Index Section
	/// </summary>
	public class INDX : Section
	{
		/// <summary>
		/// The GUID Mapped this package to the codebase on machines that support multiple codebases [GUID].
		/// </summary>
		public Guid PackageID { get; set; }

		/// <summary>
		/// The directory map format revision.
		/// </summary>
		public uint DirectoryMapVersion { get; set; }

		/// <summary>
		/// The size in bytes of the SECD/base FDEE.
		/// </summary>
		public uint SECDMapSize { get; set; }

		/// <summary>
		/// The size in bytes of the directory map.
		/// </summary>
		public uint DirectoryMapSize { get; set; }

		/// <summary>
		/// The size in bytes of all file data needed/committed to the Full file (FB1) packages.
		/// </summary>
		public uint TotalFileDataSize { get; set; }

		/// <summary>
		/// The size in bytes+ to hold all the data in the blockmap.
		/// </summary>
		public uint BlockmapSize { get; set; }

		/// <summary>
		/// The size of the full data received in the Full file (FB1) packages.
		/// </summary>
		public ulong FB1DataSize { get; set; }

		/// <summary>
		/// The maintenance segment access offset from the beginning of the section [bytes].
		/// </summary>
		public ulong SECDOffset { get; set; }

		/// <summary>
		/// The directory mapping  access offset from the beginning of the section [bytes].
		/// </summary>
		public ulong DirectoryMapOffset { get; set; }

		/// <summary>
		/// The Full file access offset from the beginning of the section [bytes].
		/// </summary>
		public ulong FB1Offset { get; set; }

		/// <summary>
		/// The Blockmap access offset from the beginning of the section [bytes].
		/// </summary>
		public ulong BlockmapOffset { get; set; }

		/// <summary>
		/// The date the directory map first created [VS_SYSTEMTIME].
		/// </summary>
		public DateTime DirmapCreateDate { get; set; }

		/// <summary>
		/// The date the directory mapping last modified [VS_SYSTEMTIME].
		/// </summary>
		public DateTime DirmapModifyDate { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="INDX"/> class.
		/// </summary>
		public INDX()
			: base()
		{
			// Marks this section as INDX so the reader and writer pick its layout; Revision and
			// Size describe that layout.
			this.Type = SectionType.INDX;
			// Revision 2 is the layout this class models; a different revision may arrange the
			// fields differently.
			this.Revision = 2;
			// Fixed byte size of the section; it must change if fields are added to or removed
			// from the stored layout.
			this.Size = 105;
		}
	}
}
