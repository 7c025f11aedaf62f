using System;
using System.Collections.Generic;
using System.Linq;
using VALVINEX.Common.RegFileParser;
using VALVINEX.Common.RegFileParser.RegistryNodes;

namespace Tordadex.MsiEditor.ImportRegistryFile
{
    /// <summary>
    /// A value of a .reg file as the importer types it: Type "REG_BINARY" and "REG_QWORD" with
    /// Value in comma-separated hex ("01,ff"), "REG_DWORD" with a decimal number,
    /// "REG_MULTI_SZ" with each string followed by a new line, "REG_EXPAND_SZ" and "REG_SZ"
    /// with the text.
    /// </summary>
    public class RegValueObject
    {
        public RegValueObject(RegistryKeyNode key, RegistryValueNode value)
        {
            ParentKey = key.FullPath;
            int separator = ParentKey.IndexOf('\\');
            ParentKeyWithoutRoot = separator < 0 ? string.Empty : ParentKey.Substring(separator + 1);
            RootIndex = RegItem.GetRootIndex(key.Root.Name);
            Value = value.HexData ?? value.Text;
            switch (value.HexData == null ? value.RegType : RegistryDataType.REG_BINARY)
            {
                case RegistryDataType.REG_BINARY:
                    Type = "REG_BINARY";
                    break;
                case RegistryDataType.REG_EXPAND_SZ:
                    Type = "REG_EXPAND_SZ";
                    break;
                case RegistryDataType.REG_DWORD:
                case RegistryDataType.REG_DWORD_BIG_ENDIAN:
                    Type = "REG_DWORD";
                    break;
                case RegistryDataType.REG_QWORD:
                    Type = "REG_QWORD";
                    Value = string.Join(",", BitConverter.GetBytes(ulong.Parse(value.Text)).Select(b => b.ToString("x2")));
                    break;
                case RegistryDataType.REG_MULTI_SZ:
                    Type = "REG_MULTI_SZ";
                    Value = Value.Length == 0 ? Value : Value.Replace("[~]", Environment.NewLine) + Environment.NewLine;
                    break;
                default:
                    Type = "REG_SZ";
                    break;
            }
        }

        public string Value { get; private set; }

        public int RootIndex { get; private set; }

        public string ParentKey { get; private set; }

        public string ParentKeyWithoutRoot { get; private set; }

        public string Type { get; private set; }
    }

    /// <summary>
    /// A .reg file read by VALVINEX.Common.RegFileParser's RegistryParser: RegValues maps the full path of each key to its
    /// values by name (empty for the default value). Removed keys and values ("[-KEY]",
    /// "name"=-) are left out. A file that cannot be read throws; IsParsingError tells of lines
    /// that were skipped.
    /// </summary>
    public class RegFileObject
    {
        public RegFileObject(string path)
        {
            var parser = new RegistryParser();
            parser.ParseRegFile(path);
            IsParsingError = parser.ErrorList.Count > 0;
            RegValues = parser.GetAllKeys(key => !key.IsRemove).ToDictionary(
                key => key.FullPath,
                key => key.Values.Where(value => !value.IsRemove).ToDictionary(value => value.Name, value => new RegValueObject(key, value)));
        }

        public Dictionary<string, Dictionary<string, RegValueObject>> RegValues { get; private set; }

        public bool IsParsingError { get; private set; }
    }
}
