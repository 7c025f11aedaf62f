namespace ICSharpCode.SharpZipLib.BZip2
{
	using System;
	using System.IO;

	/// <summary>
	/// Helper class for compression and decompression of BZip2 streams.
	/// </summary>
	public sealed class BZip2
	{
		/// <summary>
		/// Decompress the <paramref name="inStream">input</paramref> writing 
		/// uncompressed data to the <paramref name="outStream">output stream</paramref>
		/// </summary>
		/// <param name="inStream">The readable stream containing data to decompress.</param>
		/// <param name="outStream">The output stream to receive the decompressed data.</param>
		public static void Decompress(Stream inStream, Stream outStream)
		{
			if ( inStream == null )
			{
				throw new ArgumentNullException("inStream");
			}
			else if ( outStream == null )
			{
				throw new ArgumentNullException("outStream");
			}
			
			// outStream is disposed when this returns, so the caller cannot reuse it afterwards.
			using ( outStream ) {
			using ( BZip2InputStream bzipInput = new BZip2InputStream(inStream) )
			{
				// ReadByte returns -1 only at the end. Any other value is 0 to 255, so the byte
				// cast loses nothing.
				int data = bzipInput.ReadByte();
				while ( data != -1 )
				{
					outStream.WriteByte((byte)data);
					data = bzipInput.ReadByte();
				}
			}
			}
		}

		/// <summary>
		/// Compress the <paramref name="inStream">input stream</paramref> sending 
		/// the compressed data to the <paramref name="outStream">output stream</paramref>
		/// </summary>
		/// <param name="inStream">The readable stream to compress.</param>
		/// <param name="outStream">The output stream to receive the compressed data.</param>
		/// <param name="blockSize">The block size to use during compression.</param>
		/// <remarks>See <see cref="BZip2OutputStream"/> for details about block sizes</remarks>
		public static void Compress(Stream inStream, Stream outStream, int blockSize)
		{
			if ( inStream == null )
			{
				throw new ArgumentNullException("inStream");
			}
			else if ( outStream == null )
			{
				throw new ArgumentNullException("outStream");
			}
			
			// Unlike Decompress, this disposes inStream rather than outStream. The using blocks
			// dispose both even if an exception is thrown.
			using ( inStream ) {
			using ( BZip2OutputStream bzipOutput = new BZip2OutputStream(outStream, blockSize) )
			{
				for (int x = inStream.ReadByte(); x != -1; x = inStream.ReadByte() )
				{
					bzipOutput.WriteByte((byte)x);
				}
			}
			}
		}

		#region Constructors
		/// <summary>
		/// Prevents a default instance of the <see cref="BZip2"/> class from being created.
		/// </summary>
		private BZip2()
		{
		}
		#endregion
	}
}
