/*
 * Pairs an icon destination path with a source, given either as a pointer or as a file path; each
 * constructor sets only one kind of source.
 */
using System;

namespace Tordadex.Sft.Utils
{
	/// <summary>
	/// The lnk icons.
	/// </summary>
	public class LnkIcons
	{
		public IntPtr sourcePtr { get; set; }

		public string destPath { get; set; }

		public string sourcePath { get; set; }

		public LnkIcons()
		{
		}

		public LnkIcons(IntPtr ptr, string destFileName)
		{
			this.sourcePtr = ptr;
			this.destPath = destFileName;
		}

		public LnkIcons(string sourceFile, string destFileName)
		{
			this.sourcePath = sourceFile;
			this.destPath = destFileName;
		}
	}
}
