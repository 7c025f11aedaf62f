/*
 * Models each key of a parsed .reg file as a node in a tree of keys and values. Nodes link upward
 * through ParentKey, from which FullPath and Root are recomputed on each call, and downward
 * through SubKeys and Values. AddKey and AddValue are the merge points the parser uses: a key
 * added under a same-named sibling is folded into it, and a value replaces any same-named one,
 * with names compared ignoring case. GetShortPath rewrites the hive name into its short form.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace VALVINEX.Common.RegFileParser.RegistryNodes
{
    public sealed class RegistryKeyNode : RegistryNodeType
    {
        public RegistryKeyNode()
        {
            Values = new List<RegistryValueNode>();
            SubKeys = new List<RegistryKeyNode>();
            ParentKey = null;
            ItemType = NodeType.RegKey;
            IsRemove = false;
        }

        public RegistryKeyNode(string name)
            : this()
        {
            Name = name;
            // Id is the name lower-cased and is set only here; the parameterless constructor
            // leaves both Name and Id null.
            Id = Name.ToLower();
        }

        /// <summary>
        /// Under ExplicitCapture the named groups l1 and l2 become groups 1 and 2, so
        /// GetShortPath's "HK$1$2" turns HKEY_LOCAL_MACHINE into HKLM, HKEY_CURRENT_CONFIG into
        /// HKCC, and HKEY_USERS, where l2 is empty, into HKU.
        /// </summary>
        private static readonly Regex LongKeyToShort = new Regex(
            @"^HKEY_((?<l1>L)OCAL_(?<l2>M)ACHINE|(?<l1>C)URRENT_(?<l2>U)SER|(?<l1>U)SERS|(?<l1>C)LASSES_(?<l2>R)OOT|(?<l1>C)URRENT_(?<l2>C)ONFIG)",
            RegexOptions.CultureInvariant | RegexOptions.Compiled | RegexOptions.ExplicitCapture);

        private static readonly Dictionary<string, RegistryKey> RegistryRoots = new Dictionary<string, RegistryKey>();

        static RegistryKeyNode()
        {
            RegistryRoots.Add(@"HKCR", Registry.ClassesRoot);
            RegistryRoots.Add(@"HKEY_CLASSES_ROOT", Registry.ClassesRoot);
            RegistryRoots.Add(@"HKCU", Registry.CurrentUser);
            RegistryRoots.Add(@"HKEY_CURRENT_USER", Registry.CurrentUser);
            RegistryRoots.Add(@"HKLM", Registry.LocalMachine);
            RegistryRoots.Add(@"HKEY_LOCAL_MACHINE", Registry.LocalMachine);
            RegistryRoots.Add(@"HKU", Registry.Users);
            RegistryRoots.Add(@"HKEY_USERS", Registry.Users);
            RegistryRoots.Add(@"HKCC", Registry.CurrentConfig);
            RegistryRoots.Add(@"HKEY_CURRENT_CONFIG", Registry.CurrentConfig);
        }

        public override string FullPath
        {
            get
            {
                // Built recursively from the top, e.g. HKEY_CURRENT_USER → Software → App gives
                // HKEY_CURRENT_USER\Software\App; a node with no parent returns just its name.
                return ParentKey == null ? Name : ParentKey.FullPath + "\\" + Name;
            }
        }

        public override string Name { get; set; }

        public override bool IsRemove { get; set; }

        public RegistryKeyNode ParentKey { get; set; }

        public RegistryKeyNode Root
        {
            get
            {
                return ParentKey != null ? ParentKey.Root : this;
            }
        }

        public List<RegistryKeyNode> SubKeys { get; set; }

        public List<RegistryValueNode> Values { get; set; }

        public RegistryKeyNode AddKey(RegistryKeyNode registryKey)
        {
            bool alreadyExist = false;

            foreach (var subKey in SubKeys)
            {
                // A match needs the same name ignoring case and the same IsRemove flag, so [-Key]
                // and [Key] stay separate siblings.
                if (subKey.Name.ToLower() == registryKey.Name.ToLower() && subKey.IsRemove == registryKey.IsRemove)
                {
                    alreadyExist = true;
                    // The incoming node's values and subkeys are moved into the existing node
                    // recursively. The existing node is returned, and the argument itself is not
                    // added to this node.
                    foreach (var value in registryKey.Values)
                    {
                        subKey.AddValue(value);
                    }

                    foreach (var key in registryKey.SubKeys)
                    {
                        subKey.AddKey(key);
                    }

                    return subKey;
                }
            }
            
            if (!alreadyExist)
            {
                var key = registryKey;
                SubKeys.Add(key);
                key.ParentKey = this;
                return key;
            }

            return null;
        }

        public RegistryValueNode AddValue(RegistryValueNode value)
        {
            foreach (var eqValue in Values)
            {
                // Only the first same-named value is removed. The break is required because
                // removing from Values while the foreach continues would throw. The new value then
                // goes to the end, so the last definition in a file wins.
                if (eqValue.Name.ToLower() == value.Name.ToLower())
                {
                    Values.Remove(eqValue);
                    break;
                }
            }

            value.ParentKey = this;
            Values.Add(value);
            return value;
        }

        public List<RegistryKeyNode> GetAllSubkeys(Func<RegistryKeyNode, bool> condition = null)
        {
            var keys = new List<RegistryKeyNode>();

            // The walk is pre-order and depth-first. The condition only filters what is returned,
            // so subkeys of a rejected key are still searched.
            foreach (RegistryKeyNode subKey in SubKeys)
            {
                if (condition == null || condition(subKey))
                {
                    keys.Add(subKey);
                }

                keys.AddRange(subKey.GetAllSubkeys(condition));
            }

            return keys;
        }

        public string GetShortPath()
        {
            return LongKeyToShort.Replace(FullPath, "HK$1$2");
        }
    }
}
