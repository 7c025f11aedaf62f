/*
 * Derives a 12-byte key from a seed by stepping three 32-bit key registers once per seed byte and
 * then packing them.
 */
using System;
using System.Security.Cryptography;
using ICSharpCode.SharpZipLib.Checksums;

namespace ICSharpCode.SharpZipLib.Encryption
{
	/// <summary>
	/// PkzipClassic embodies the classic or original encryption facilities used in Pkzip archives.
	/// </summary>
	public abstract class PkzipClassic : SymmetricAlgorithm 
	{
		/// <summary>
		/// Generates new encryption keys.
		/// </summary>
		/// <param name="seed">Seed used to initialise keys.</param>
		/// <returns>A new key value.</returns>
		public static byte[] GenerateKeys(byte[] seed)
		{
			// A null seed throws ArgumentNullException; an empty seed throws ArgumentException.
			if ( seed == null ) {
				throw new ArgumentNullException("seed");
			}

			if ( seed.Length == 0 ) {
				throw new ArgumentException("Length is zero", "seed");
			}

			uint[] newKeys = new uint[] { 0x12345678, 0x23456789, 0x34567890 };
			
			// Each step uses the register just updated: key 0 takes a CRC step with the seed byte,
			// key 1 adds key 0's low byte and then a multiply-add, and key 2 takes a CRC step with
			// key 1's top byte. The uint arithmetic wraps modulo 2^32 in an unchecked context.
			for (int i = 0; i < seed.Length; ++i) {
				newKeys[0] = Crc32.ComputeCrc32(newKeys[0], seed[i]);
				newKeys[1] = newKeys[1] + (byte)newKeys[0];
				newKeys[1] = newKeys[1] * 134775813 + 1;
				newKeys[2] = Crc32.ComputeCrc32(newKeys[2], (byte)(newKeys[1] >> 24));
			}
			
			// Little-endian packing: bytes 4k to 4k+3 hold key k, lowest byte first.
			byte[] result = new byte[12];
			result[0] = (byte)(newKeys[0] & 0xff);
			result[1] = (byte)((newKeys[0] >> 8) & 0xff);
			result[2] = (byte)((newKeys[0] >> 16) & 0xff);
			result[3] = (byte)((newKeys[0] >> 24) & 0xff);

			result[4] = (byte)(newKeys[1] & 0xff);
			result[5] = (byte)((newKeys[1] >> 8) & 0xff);
			result[6] = (byte)((newKeys[1] >> 16) & 0xff);
			result[7] = (byte)((newKeys[1] >> 24) & 0xff);

			result[8] = (byte)(newKeys[2] & 0xff);
			result[9] = (byte)((newKeys[2] >> 8) & 0xff);
			result[10] = (byte)((newKeys[2] >> 16) & 0xff);
			result[11] = (byte)((newKeys[2] >> 24) & 0xff);

			return result;
		}
	}
}
