using System;
using VALVINEX.Common.RegFileParser.RegistryNodes;

namespace Tordadex.MsiEditor.ImportRegistryFile
{
    /// <summary>
    /// Whether an entry of a .reg file adds a key or value, or removes it ("[-KEY]", "name"=-).
    /// </summary>
    public enum StateType
    {
        Add,
        Remove
    }

    /// <summary>
    /// A key or value read from a .reg file, to become a row of the Registry table: Root and
    /// KeyWithoutRoot give its Root and Key, ValueName its Name ("+" for a key alone, empty for
    /// the default value), Value its Value and Component its Component_.
    /// </summary>
    public class RegItem
    {
        private static readonly string[] Roots = { "HKEY_CLASSES_ROOT", "HKEY_CURRENT_USER", "HKEY_LOCAL_MACHINE", "HKEY_USERS" };

        public RegItem()
        {
            Root = -1;
        }

        /// <summary>
        /// A key alone, e.g. "HKEY_CURRENT_USER\Software\Acme".
        /// </summary>
        public RegItem(string key)
        {
            Key = key;
            FullKey = key;
            ValueName = "+";
            ItemType = NodeType.RegKey;
            int separator = key.IndexOf('\\');
            Root = GetRootIndex(separator < 0 ? key : key.Substring(0, separator));
            KeyWithoutRoot = separator < 0 ? string.Empty : key.Substring(separator + 1);
        }

        /// <summary>
        /// A value of a key; Key is the value's full path, FullKey its key's.
        /// </summary>
        public RegItem(string name, string value, int rootIndex, string parentKey, string parentKeyWithoutRoot, string type)
        {
            Key = parentKey + "\\" + name;
            FullKey = parentKey;
            ValueName = name;
            Value = value;
            Root = rootIndex;
            KeyWithoutRoot = parentKeyWithoutRoot;
            RegItemType = type;
            ItemType = NodeType.RegValue;
        }

        public string Key { get; set; }

        public string FullKey { get; set; }

        public string ValueName { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// The registry data type as VALVINEX.Common.RegFileParser names it, e.g. "REG_DWORD"; null for a key.
        /// </summary>
        public string RegItemType { get; set; }

        public NodeType ItemType { get; set; }

        public StateType State { get; set; }

        /// <summary>
        /// The Registry table's Root: 0 HKEY_CLASSES_ROOT, 1 HKEY_CURRENT_USER, 2
        /// HKEY_LOCAL_MACHINE, 3 HKEY_USERS; -1 for another root.
        /// </summary>
        public int Root { get; set; }

        public string KeyWithoutRoot { get; set; }

        public string Component { get; set; }

        internal static int GetRootIndex(string root)
        {
            return Array.IndexOf(Roots, root.ToUpperInvariant());
        }
    }
}
