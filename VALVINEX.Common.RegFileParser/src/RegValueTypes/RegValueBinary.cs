/*
 * Holds a registry value as raw bytes and writes it back in .reg hex notation. The bytes are
 * exposed as Base64 through Value. RegFileString chooses the terminator to append from the data
 * type it is asked to write, so the same bytes can be emitted as plain binary or as a hex-encoded
 * string type.
 */
using System;
using VALVINEX.Common.RegFileParser.RegistryNodes;

namespace VALVINEX.Common.RegFileParser.RegValueTypes
{
    class RegValueBinary : IRegistryValue
    {
        /// <summary>
        /// The binary value.
        /// </summary>
        private byte[] val;

        /// <summary>
        /// Initializes a new instance of RegValueBinary.
        /// </summary>
        /// <param name="binary">The binary data to be contained.</param>
        public RegValueBinary(byte[] binary)
        {
            val = binary;
        }

        #region Implementation of IRegistryValue

        public string Value
        {
            get
            {
                return Convert.ToBase64String(val);
            }
            set
            {
                val = Convert.FromBase64String(value);
            }
        }
        /// <summary>
        /// The type goes into the prefix as its enum number in lower-case hex, e.g. 11 gives
        /// "hex(b):". Single-string types get two zero bytes appended. REG_MULTI_SZ first has
        /// UnreplaceBrackets applied for the given editor version and then gets four zero bytes.
        /// </summary>
        public string RegFileString(RegistryDataType type, int regEditVersion)
        {
            switch (type)
            {
                case RegistryDataType.REG_SZ:
                case RegistryDataType.REG_EXPAND_SZ:
                case RegistryDataType.REG_LINK:
                    return "hex(" + ((byte)type).ToString("x") + "):" +
                           RegValueHelper.RegFileHex(val) + ",00,00";
                case RegistryDataType.REG_MULTI_SZ:
                    return "hex(" + ((byte)type).ToString("x") + "):" +
                           RegValueHelper.RegFileHex(RegValueHelper.UnreplaceBrackets(val, regEditVersion)) + ",00,00,00,00";
                default:
                    return "hex(" + ((byte)type).ToString("x") + "):" +
                           RegValueHelper.RegFileHex(val);
            }
        }


        public override string ToString()
        {
            // The Text of every binary value is this fixed marker, and the parser's entry list
            // passes it on as Value.
            return "<binary>";
        }
        #endregion
    }

}
