/*
 * Parses one logical value line of a .reg file into a typed value held behind IRegistryValue, and
 * exposes that value as text or hex. The constructor splits the line with RegistryParser.RxValue
 * and resolves the data type from its type prefix. It then chooses a number, string or byte
 * representation from the type, the prefix and the content. RegistryKeyNode.AddValue later sets
 * ParentKey, which FullPath depends on. A line that does not match leaves the defaults: empty
 * name, REG_SZ and an empty string.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using VALVINEX.Common.RegFileParser.RegValueTypes;

namespace VALVINEX.Common.RegFileParser.RegistryNodes
{
    public sealed class RegistryValueNode : RegistryNodeType
    {
        private IRegistryValue regValue;

        public RegistryValueNode()
        {
            ItemType = NodeType.RegValue;
            RegType = RegistryDataType.REG_SZ;
            Name = string.Empty;
            regValue = new RegValueString(string.Empty);
            IsRemove = false;
        }

        public RegistryValueNode(string regfilestring, int regEditVersion)
            : this()
        {
            // The line must already be complete; the parser joins backslash-continued hex lines
            // before calling this.
            if (RegistryParser.RxValue.IsMatch(regfilestring))
            {
                var match = RegistryParser.RxValue.Match(regfilestring);

                string regName = match.Groups["name"].Value;
                // "@" is the default value and gets an empty name; quoted names are unescaped.
                regName = regName == "@" ? string.Empty : Unescape(regName);
                Name = regName;
                Id = Name.ToLower();

                // Type is the text before the colon, such as dword, hex or hex(2), or empty for a
                // quoted string; TypeFromString maps it to a RegistryDataType.
                string regType = match.Groups["type"].Value;
                var type = RegValueHelper.TypeFromString(regType);

                RegType = type;
                string regValue = match.Groups["value"].Value;

                // "Name"=- has no type and a bare dash, which marks the value for deletion; the
                // node keeps an empty string value.
                if (regType == string.Empty && regValue == "-")
                {
                    this.regValue = new RegValueString(string.Empty);
                    this.IsRemove = true;
                    return;
                }

                switch (type)
                {
                    case RegistryDataType.REG_NONE:
                    case RegistryDataType.REG_BINARY:
                    case RegistryDataType.REG_RESOURCE_LIST:
                    case RegistryDataType.REG_FULL_RESOURCE_DESCRIPTOR:
                    case RegistryDataType.REG_RESOURCE_REQUIREMENTS_LIST:
                        // These types are always stored as the bytes parsed from the
                        // comma-separated hex.
                        this.regValue = new RegValueBinary(
                            RegValueHelper.BytesFromRegHex(regValue));
                        break;
                    case RegistryDataType.REG_DWORD:
                    case RegistryDataType.REG_DWORD_BIG_ENDIAN:
                        // A hex-encoded dword is read only when it is exactly 4 bytes, little-endian
                        // (de,00,00,00 gives 222) or for hex(5) big-endian; other lengths stay bytes.
                        if (regType.Contains("hex"))
                        {
                            // e.g. "posLocX"=hex:de,00,00,00
                            if (RegValueHelper.BytesFromRegHex(regValue).Length == 4)
                            {
                                var bytes = RegValueHelper.BytesFromRegHex(regValue);
                                if (type == RegistryDataType.REG_DWORD_BIG_ENDIAN)
                                {
                                    Array.Reverse(bytes);
                                }

                                // BitConverter.ToUInt32 reads the bytes in host order, so after
                                // the reversal hex(5) 00,00,00,de also gives 222.
                                this.regValue = new RegValueNum(
                                    BitConverter.ToUInt32(
                                        bytes,
                                        0));
                            }
                            else
                            {
                                this.regValue = new RegValueBinary(
                                    RegValueHelper.BytesFromRegHex(regValue));
                            }
                        }
                        else
                        {
                            ulong num;
                            // The dword: form is plain hexadecimal text parsed as a 64-bit number,
                            // e.g. dword:0000000a gives 10. Text that does not parse leaves an
                            // empty byte array instead of a number.
                            if (ulong.TryParse(regValue, System.Globalization.NumberStyles.HexNumber, null, out num))
                            {
                                this.regValue = new RegValueNum(num);
                            }
                            else
                            {
                                this.regValue = new RegValueBinary(new byte[0]);
                            }
                        }

                        break;
                    case RegistryDataType.REG_QWORD:
                        // A QWORD is kept as a number only when exactly 8 bytes are given, read in
                        // host byte order by BitConverter; any other length keeps the raw bytes.
                        if (RegValueHelper.BytesFromRegHex(regValue).Length == 8)
                        {
                            this.regValue = new RegValueNum(
                                BitConverter.ToUInt64(
                                    RegValueHelper.BytesFromRegHex(regValue),
                                    0));
                        }
                        else
                        {
                            this.regValue = new RegValueBinary(
                                RegValueHelper.BytesFromRegHex(regValue));
                        }

                        break;
                    case RegistryDataType.REG_SZ:
                    case RegistryDataType.REG_EXPAND_SZ:
                    case RegistryDataType.REG_LINK:
                    case RegistryDataType.REG_MULTI_SZ:
                        if (regType.Contains("hex"))
                        {
                            // Hex-encoded string data is decoded for the editor version and
                            // trailing NUL characters are dropped, so the terminator does not
                            // reach the text; RegValueBinary.RegFileString adds it back when
                            // writing.
                            regValue = RegValueHelper.StringFromRegHex(regValue, regEditVersion).TrimEnd('\0');
                        }
                        else if (regType == string.Empty)
                        {
                            regValue = Unescape(regValue);
                        }

                        if (type == RegistryDataType.REG_MULTI_SZ)
                        {
                            // Brackets are escaped first and NULs become [~] afterwards, so
                            // separators stay distinct from literal brackets, e.g. a, NUL, b[1]
                            // becomes a[~]b[\[]1[\]].
                            regValue = Regex.Replace(
                                regValue,
                                @"(?<bracket>[\[\]])",
                                @"[\${bracket}]").Replace("\0", "[~]");
                        }

                        // Text is kept as bytes through StringToBytes, not as a string, when it
                        // has a control character other than tab (CR and LF included) or any code
                        // unit of 55296 or above.
                        bool isBinary = regValue.Any(ch => (ch < 32 || ch >= 55296) && ch != 9);
                        if (isBinary)
                        {
                            this.regValue = new RegValueBinary(RegValueHelper.StringToBytes(
                                regValue));
                        }
                        else
                        {
                            this.regValue = new RegValueString(regValue);
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Drops one enclosing quote at each end and undoes .reg escaping, turning \\ into \ and \"
        /// into ".
        /// </summary>
        private static string Unescape(string quoted)
        {
            return Regex.Replace(quoted, "^\"|\"$", string.Empty).Replace("\\\\", "\\").Replace("\\\"", "\"");
        }

        public override string FullPath
        {
            get
            {
                return ParentKey == null ? Name : ParentKey.FullPath + "\\" + Name;
            }
        }

        public sealed override string Name { get; set; }

        public sealed override bool IsRemove { get; set; }

        public RegistryKeyNode ParentKey { get; set; }

        public RegistryDataType RegType { get; set; }

        /// <summary>
        /// The bytes of a value kept as bytes (hex, binary and resource types, or text with control
        /// characters), comma-separated as after "hex:", e.g. "01,02,ff"; null for a number or text.
        /// </summary>
        public string HexData
        {
            get
            {
                // Writing as REG_BINARY appends no terminator, so the text after the first colon
                // is the bare byte list; the version argument only matters for REG_MULTI_SZ.
                string text = regValue is RegValueBinary ? regValue.RegFileString(RegistryDataType.REG_BINARY, 5) : null;
                return text == null ? null : text.Substring(text.IndexOf(':') + 1);
            }
        }

        public string Text
        {
            get
            {
                if (regValue == null)
                {
                    return string.Empty;
                }
                else
                {
                    // For bytes this is the fixed "<binary>" marker; for other kinds it is
                    // whatever their ToString returns.
                    return regValue.ToString();
                }
            }
        }
    }
}
