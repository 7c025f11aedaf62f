/*
 * Registry data types stored as a byte with values 0 to 11, so each one casts to and from the n in
 * hex(n) prefixes.
 */
using global::VALVINEX.Common.RegFileParser;
using global::VALVINEX.Common.RegFileParser.RegistryNodes;

namespace VALVINEX.Common.RegFileParser.RegistryNodes
{
	public enum RegistryDataType : byte
	{
		REG_NONE,
		REG_SZ,
		REG_EXPAND_SZ,
		REG_BINARY,
		REG_DWORD,
		REG_DWORD_BIG_ENDIAN,
		REG_LINK,
		REG_MULTI_SZ,
		REG_RESOURCE_LIST,
		REG_FULL_RESOURCE_DESCRIPTOR,
		REG_RESOURCE_REQUIREMENTS_LIST,
		REG_QWORD
	}
}
