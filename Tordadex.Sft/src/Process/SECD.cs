using System;

namespace Tordadex.Sft.Process
{
	/// <summary>
	/// Security Descriptor Section
	/// </summary>
	public class SECD : Section
	{
		/// <summary>
		/// The SD[Index(#)] for each file.
		/// </summary>
		public uint SecurityDescriptorIndex { get; set; }

		/// <summary>
		/// The size in bytes of each SD[Index(#)]  that has been inlined with the index. 
		/// </summary>
		public uint SecurityDescriptorSize { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="SECD"/> class.
		/// </summary>
		public SECD()
			: base()
		{
			// Marks this section as SECD at revision 8. The size is not set here, and stays
			// whatever the base class sets.
			this.Type = SectionType.SECD;
			this.Revision = 8;
		}
	}
}
