/*
 * Converts a diff registry value into an SftValueEntity. Its type name is parsed into a
 * RegistryDataType, and its Si field picks the attribute flags. Its text is then decoded by type:
 * Base64 or hex for binary, decimal for QWORD and DWORD, optional Base64 UTF-16 for strings, with
 * escapes for multi-strings. An empty binary value is read from the live registry at keyPath
 * instead. Resulting strings pass through VrgParseItems.GetSftValue.
 */
using log4net;
using System;
using System.Reflection;
using Tordadex.Sft.DiffSettings;
using Tordadex.Sft.Process;
using Microsoft.Win32;
using Registry = Microsoft.Win32.Registry;

namespace Tordadex.Sft.Utils
{
	/// <summary>
	/// Helpers.
	/// </summary>
	public static class Helper
	{
		/// <summary>
		/// Logger.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// The enc attribute of a diff value: YES when its text is Base64.
		/// </summary>
		public enum Encoding
		{
			NO = 0,
			YES = 1
		}

		/// <summary>
		/// Gets the type of the registry value by diff value type.
		/// </summary>
		/// <returns>The registry value type by diff value type.</returns>
		/// <param name="registerTypeName">Register type name.</param>
		private static RegistryDataType GetRegistryValueTypeByDiffValueType(string registerTypeName)
		{
			// Enum.Parse throws ArgumentException when the name is not a RegistryDataType member.
			return (RegistryDataType)Enum.Parse(typeof(RegistryDataType), registerTypeName);
		}

		/// <summary>
		/// Gets the value entity. Get registry name, value and data type
		/// </summary>
		/// <returns>The value entity.</returns>
		/// <param name="keyPath">Key path.</param>
		/// <param name="regValue">Register value.</param>
		public static SftValueEntity GetValueEntity(string keyPath, RegValue regValue)
		{
			// The attributes are 0x2000 only when Si equals RegistryValueShortcutPointer.YES,
			// otherwise 0x4400.
			SftValueEntity ret = new SftValueEntity() {
				Name = VrgParseItems.GetSftValue(regValue.Name),
				entryType = RegistryEntryType.RegistryValue,
				ValueType = GetRegistryValueTypeByDiffValueType(((RegistryDataType)regValue.Type).ToString()),
				attributes = (VRDAttribs)(regValue.Si != (int)RegistryValueShortcutPointer.YES
					? 0x4400u
					: 0x2000u
				)
			};

			// The raw text is the default result, and the switch below replaces it for non-empty
			// values.
			ret.Value = regValue.Value;

			if (!string.IsNullOrEmpty(regValue.Value)) {
				switch (ret.ValueType) {
				case RegistryDataType.REG_BINARY:
				{
					if (regValue.Encoded == (int)Encoding.YES) {
						ret.Value = Convert.FromBase64String(regValue.Value);
					}
					else {
						int n = regValue.Value.Length;
						// An odd-length hex string gets a leading zero, which is written back to
						// regValue.Value, so "ABC" becomes "0ABC" and yields bytes 0x0A, 0xBC.
						if (n % 2 > 0) {
							regValue.Value = "0" + regValue.Value;
							++n;
						}
						var val = new byte[n / 2];
						int k = 0;
						for (int i = 0; i < n; i += 2) {
							val[k++] = Convert.ToByte(regValue.Value.Substring(i, 2), 16);
						}
						ret.Value = val;
					}
					break;
				}
				case RegistryDataType.REG_QWORD:
					ret.Value = ulong.Parse(regValue.Value);
					break;
				case RegistryDataType.REG_DWORD:
				{
					// Masking keeps the low 32 bits, so "-1" becomes 4294967295 and uint.Parse
					// cannot fail on negative text.
					long unsigned = long.Parse(regValue.Value) & 0xFFFFffff;
					uint val = uint.Parse(unsigned.ToString());
					ret.Value = uint.Parse(val.ToString());
					break;
				}
				case RegistryDataType.REG_SZ:
				case RegistryDataType.REG_EXPAND_SZ:
				case RegistryDataType.REG_MULTI_SZ:
				{
					if (regValue.Encoded == (int)Encoding.YES) {
						byte[] base64EncodedBytes = Convert.FromBase64String(regValue.Value);
						ret.Value = System.Text.Encoding.Unicode.GetString(base64EncodedBytes);
					}
					else {
						ret.Value = regValue.Value;
					}

					if (ret.ValueType == RegistryDataType.REG_MULTI_SZ) {
						// The escapes "[\[]" and "[\]]" turn into brackets and "[~]" becomes the
						// separator, so "a[~]b" yields {"a","b"}.
						ret.Value = (ret.Value as string).Replace("[\\[]", "[").Replace("[\\]]", "]").Replace("[~]", "\0").Split(new[] { '\0' });
					}

					break;
				}
				default:
					// Any value type not handled above throws here, but only when the text is
					// non-empty.
					throw new ApplicationException("Unknown register value type");
				}
			}
			else {
				if (ret.ValueType == RegistryDataType.REG_BINARY) {
					// A missing value yields null, so the entity then carries no data.
					var data = Registry.GetValue(keyPath, regValue.Name, null);
					if (null == data) {
						ret.Value = null;
					}
					else {
						ret.Value = data;
					}
				}
				else {
					ret.Value = null;
				}
			}

			if (ret.Value is string && ret.Value != null) {
				ret.Value = VrgParseItems.GetSftValue((string)ret.Value);
			}
			else if (ret.Value is string[]) {
				int len = ((string[])ret.Value).Length;
				string[] val = (string[])ret.Value;

				for (int i = 0; i < len; ++i) {
					val[i] = VrgParseItems.GetSftValue(val[i]);
				}

				ret.Value=val;
			}

			// An empty or "@" name maps to "(Default)".
			if (ret.Name == "@" || ret.Name == "") {
				ret.Name = "(Default)";
			}

			return ret;
		}
	}
}
