/*
 * Tags a node as a key or a value; Undefined is the zero default.
 */
using global::VALVINEX.Common.RegFileParser;
using global::VALVINEX.Common.RegFileParser.RegistryNodes;

namespace VALVINEX.Common.RegFileParser.RegistryNodes
{
	public enum NodeType
	{
		Undefined,
		RegKey,
		RegValue
	}
}
