/*
 * Holds registry text and renders it as a quoted string or as hex(n) UTF-16 bytes, depending on
 * the type.
 */
using System;
using System.Linq;
using System.Security.AccessControl;
using global::VALVINEX.Common.RegFileParser;
using global::VALVINEX.Common.RegFileParser.RegistryNodes;

namespace VALVINEX.Common.RegFileParser.RegValueTypes
{
	internal class RegValueString : IRegistryValue
	{
		private string val;

		public RegValueString(string str)
		{
			this.val = str;
		}

		public string Value
		{
			get
			{
				return this.val;
			}
			set
			{
				this.val = value;
			}
		}

		public string RegFileString(RegistryDataType type, int regEditVersion)
		{
			if (type == RegistryDataType.REG_SZ)
			{
				// Backslashes are doubled before quotes are escaped, so the backslashes added for
				// quotes are not doubled again.
				return "\"" + this.val.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
			}
			if (type == RegistryDataType.REG_MULTI_SZ)
			{
				// Bracket markers become nulls, and RegFileHex's terminator plus ",00,00" ends the
				// list with two nulls: "a[~]b" gives hex(7):61,00,00,00,62,00,00,00,00,00.
				return string.Concat(new string[]
				{
					"hex(",
					((byte)type).ToString("x"),
					"):",
					RegValueHelper.RegFileHex(RegValueHelper.UnreplaceBrackets(this.val)),
					",00,00"
				});
			}
			return "hex(" + ((byte)type).ToString("x") + "):" + RegValueHelper.RegFileHex(this.val);
		}

		public override string ToString()
		{
			return this.val;
		}
	}
}
