/*
 * Holds an unsigned 64-bit registry number and renders it either as a dword line or as hex(n)
 * bytes.
 */
using System.Globalization;
using System.Linq;
using System.Security.AccessControl;
using global::VALVINEX.Common.RegFileParser;
using global::VALVINEX.Common.RegFileParser.RegistryNodes;

namespace VALVINEX.Common.RegFileParser.RegValueTypes
{
	internal class RegValueNum : IRegistryValue
	{
		private ulong val;

		public RegValueNum(ulong num)
		{
			this.val = num;
		}

		public string Value
		{
			get
			{
				return this.val.ToString(CultureInfo.InvariantCulture);
			}
			set
			{
				ulong num;
				// Text that does not parse as a ulong, including negative numbers, sets the value
				// to 0; the getter formats with the invariant culture.
				this.val = ((!ulong.TryParse(value, out num)) ? 0uL : num);
			}
		}

		public string RegFileString(RegistryDataType type, int regEditVersion)
		{
			if (type == RegistryDataType.REG_DWORD && this.val <= ulong.MaxValue)
			{
				return "dword:" + this.val.ToString("x8");
			}
			// Non-dword types get the eight ulong bytes in machine byte order, for example hex(b):
			// for REG_QWORD.
			return string.Concat(new string[]
			{
				"hex(",
				((byte)type).ToString("x"),
				"):",
				RegValueHelper.RegFileHex(this.val)
			});
		}

		public override string ToString()
		{
			return this.val.ToString(CultureInfo.InvariantCulture);
		}
	}
}
