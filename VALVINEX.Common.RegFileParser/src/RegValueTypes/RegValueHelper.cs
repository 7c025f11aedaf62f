/*
 * Converts registry values between strings, byte arrays and the comma-separated hex text of .reg
 * files, and maps type prefixes to RegistryDataType. Text is read as two-byte chars when
 * regEditVersion is 5 and as one byte per char when it is 4. The byte overload of
 * UnreplaceBrackets round-trips through StringFromBytes and StringToBytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using global::VALVINEX.Common.RegFileParser;
using global::VALVINEX.Common.RegFileParser.RegistryNodes;

namespace VALVINEX.Common.RegFileParser.RegValueTypes
{
	internal static class RegValueHelper
	{
		public static byte[] BytesFromRegHex(string val)
		{
			byte tempbyte = 0;
			string str = val.Replace(',', ' ');
			// Tokens are split on commas and spaces, and tokens that are not a hex byte are
			// dropped. The select reads the tempbyte that the where clause set for the same token;
			// this works because both run per element during ToArray. Example: "01,ff" gives
			// {0x01, 0xFF}.
			IEnumerable<byte> enumerable = from hex in (from hex in str.Split(new char[]
				{
					' '
				}, StringSplitOptions.RemoveEmptyEntries)
			where byte.TryParse(hex, global::System.Globalization.NumberStyles.HexNumber, null, out tempbyte)
			select hex)
			select tempbyte;
			return enumerable.ToArray<byte>();
		}

		/// <summary>
		/// Writes each char as its two BitConverter bytes, then one more UTF-16 null, so "A" gives
		/// "41,00,00,00" on little-endian machines.
		/// </summary>
		public static string RegFileHex(string val)
		{
			IEnumerable<string> enumerable = from bt in RegValueHelper.StringToBytes(val)
			select bt.ToString("x2");
			List<string> source = new List<string>(enumerable);
			source.Add("00");
			source.Add("00");
			return string.Join(",", source.ToArray());
		}

		public static string RegFileHex(ulong val)
		{
			IEnumerable<string> enumerable = from bt in BitConverter.GetBytes(val)
			select bt.ToString("x2");
			return string.Join(",", new List<string>(enumerable).ToArray());
		}

		public static string RegFileHex(byte[] val)
		{
			IEnumerable<string> enumerable = from bt in val
			select bt.ToString("x2");
			return string.Join(",", new List<string>(enumerable).ToArray());
		}

		/// <summary>
		/// Any other version yields an empty string. An odd byte count under version 5 makes ToChar
		/// fail, and that failure is rethrown as a plain Exception.
		/// </summary>
		public static string StringFromBytes(byte[] bytes, int regEditVersion)
		{
			string text;
			try
			{
				text = string.Empty;
				if (regEditVersion == 5)
				{
					for (int i = 0; i < bytes.Length; i += 2)
					{
						text += new string(BitConverter.ToChar(bytes, i), 1);
					}
				}
				if (regEditVersion == 4)
				{
					for (int i = 0; i < bytes.Length; i++)
					{
						text += new string(BitConverter.ToChar(new byte[]
						{
							bytes[i],
							0
						}, 0), 1);
					}
				}
			}
			catch
			{
				throw new Exception("Cann't convert bytes to string.");
			}
			return text;
		}

		public static string StringFromRegHex(string val, int regEditVersion)
		{
			return RegValueHelper.StringFromBytes(RegValueHelper.BytesFromRegHex(val), regEditVersion);
		}

		public static byte[] StringToBytes(string str)
		{
			List<byte> list = new List<byte>();
			foreach (char value in str.ToCharArray())
			{
				list.AddRange(BitConverter.GetBytes(value));
			}
			return list.ToArray();
		}

		public static RegistryDataType TypeFromString(string typestr)
		{
			// Only one hex digit is captured, so "hex(7)" gives REG_MULTI_SZ and codes c to f fall
			// back to REG_NONE.
			Regex regex = new Regex("hex\\((?<num>[\\da-f])\\)", RegexOptions.IgnoreCase);
			if (regex.IsMatch(typestr))
			{
				int num = 0;
				if (int.TryParse(regex.Match(typestr).Groups["num"].Value, global::System.Globalization.NumberStyles.HexNumber, null, out num) && num <= 11)
				{
					return (RegistryDataType)num;
				}
				return RegistryDataType.REG_NONE;
			}
			else
			{
				string text;
				if ((text = typestr.ToLower()) != null)
				{
					// An empty prefix means REG_SZ; any unknown prefix gives REG_NONE.
					if (text == "")
					{
						return RegistryDataType.REG_SZ;
					}
					if (text == "hex")
					{
						return RegistryDataType.REG_BINARY;
					}
					if (text == "dword")
					{
						return RegistryDataType.REG_DWORD;
					}
				}
				return RegistryDataType.REG_NONE;
			}
		}

		public static string UnreplaceBrackets(string str)
		{
			// Turns "[~]" into a null char and turns "[\[]" and "[\]]" back into brackets.
			return str.Replace("[~]", "\0").Replace("[\\[]", "[").Replace("[\\]]", "]");
		}

		public static byte[] UnreplaceBrackets(byte[] bytes, int regEditVersion)
		{
			return RegValueHelper.StringToBytes(RegValueHelper.UnreplaceBrackets(RegValueHelper.StringFromBytes(bytes, regEditVersion)));
		}
	}
}
