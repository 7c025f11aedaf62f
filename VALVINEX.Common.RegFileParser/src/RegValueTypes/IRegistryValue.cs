/*
 * Registry value contract: a text form, plus rendering to .reg data text for a given type and
 * version.
 */
using global::VALVINEX.Common.RegFileParser;
using global::VALVINEX.Common.RegFileParser.RegistryNodes;

namespace VALVINEX.Common.RegFileParser.RegValueTypes
{
	public interface IRegistryValue
	{
		string Value
		{
			get;
			set;
		}

		string RegFileString(RegistryDataType type, int regEditVersion);
	}
}
