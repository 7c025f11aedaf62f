using System;

namespace Tordadex.Sft.Process
{
	/// <summary>
	/// Package Properties Section
	/// </summary>
	public class PROP : Section
	{
		/// <summary>
		/// The minimum bitrate needed for package transmission [KB].
		/// </summary>
		public uint Bitrate { get; set; }

		/// <summary>
		/// The locale of the package.
		/// </summary>
		public uint StreamID { get; set; }

		/// <summary>
		/// Type of block compression used in package.
		/// </summary>
		public Compression Compression { get; set; }

		/// <summary>
		/// Size of compressed blocks.
		/// </summary>
		public uint BlockSize { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="PROP"/> class.
		/// </summary>
		public PROP()
			: base()
		{
			// Marks this section as PROP; the revision and size describe this class's layout.
			this.Type = SectionType.PROP;
			this.Revision = 1;
			// Fixed byte size of the section; it must change if the stored fields change.
			this.Size = 33;
		}
	}
}
