/*
 * Turns registry data into trees of SftKeyEntity and SftValueEntity nodes, either from live
 * HKEY_LOCAL_MACHINE keys or from the REGKEY and REGVALUE elements read from an OSD file.
 * buildTree groups RegKey records under one node per hive and hands each path to
 * ParseOsdRegSubKey. ParseOsdRegSubKey walks or creates one key per path segment and converts each
 * RegValue's text by its type. findKey follows an existing branch for as long as its segments
 * match. The two create methods find or add fixed key chains, one under a given root and one under
 * the shared EntitiesContainer.Entities.Register tree.
 */
using System;
using log4net;
using Microsoft.Win32;
using BusinessLayer.Common.Messaging;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Tordadex.Sft.Helpers;

namespace Tordadex.Sft.Process.OSD
{
    public static class RegistryParser
    {
        /// <summary>
        /// Logger for this class, used to report OSD values whose text cannot be converted to their
        /// declared type.
        /// </summary>
        private static readonly ILog Log =
            LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Builds a key node for HKEY_LOCAL_MACHINE\key\subKey whose ShortName is the full
        /// REGISTRY\MACHINE path. For example, key "SOFTWARE" and subKey "App" give
        /// REGISTRY\MACHINE\SOFTWARE\App. Its children are the values read by getValues, so a
        /// missing key yields a node with no values.
        /// </summary>
        public static SftKeyEntity buildSftKeyEntity(string key, string subKey)
        {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(key + "\\" + subKey);
            SftKeyEntity entity = new SftKeyEntity()
            {
                attributes = VRDAttribs.VirtualValue,
                entryType = RegistryEntryType.RegistryKey,
                ShortName = string.Format(@"REGISTRY\MACHINE\{0}\{1}", key, subKey),
                RegisterEntities = getValues(key + "\\" + subKey)
            };
            return entity;
        }

        /// <summary>
        /// Reads every value of an HKEY_LOCAL_MACHINE key into value nodes. Each node keeps the raw
        /// object from GetValue and maps the RegistryValueKind to RegistryDataType by its numeric
        /// value. Subkeys are not read.
        /// </summary>
        public static List<SftRegisterEntity> getValues(string key)
        {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey(key);
            List<SftRegisterEntity> listRegs = new List<SftRegisterEntity>();
            // OpenSubKey returns null for a missing key, which yields an empty list.
            if (rk == null)
                return listRegs;
            foreach (string valueName in rk.GetValueNames())
            {
                SftValueEntity valueKey = new SftValueEntity()
                {
                    attributes = VRDAttribs.Reserved2 | VRDAttribs.HasValue | VRDAttribs.NonDefaultValue,
                    entryType = RegistryEntryType.RegistryValue,
                    Name = valueName,
                    Value = rk.GetValue(valueName),
                    ValueType = (RegistryDataType)(int)rk.GetValueKind(valueName),
                };

                listRegs.Add(valueKey);
            }
            return listRegs;
        }

        /// <summary>
        /// Builds tree to register keys from osd
        /// </summary>
        /// <param name="Registry">List of registry keys</param>
        /// <returns>Root of the tree</returns>
        public static SftKeyEntity buildTree(List<RegKey> Registry, string OsdName)
        {
            // Unnamed root whose direct children are one key node per hive, matched
            // case-insensitively.
            SftKeyEntity sftRegistryRoot = new SftKeyEntity();

            foreach (RegKey reg in Registry)
            {
                // The editor saves a key that has values as "<parent path>\\<hive>\<full path>"
                // (FormMain.buildRegistryXmlFromTree); its path is the part after the hive.
                string marker = @"\\" + reg.Hive + @"\";
                // Prefixing a backslash lets the marker match even when the parent path is empty.
                // Example: Hive "MACHINE" and Key "A\\MACHINE\A\B" become "\A\\MACHINE\A\B"; the
                // marker is found at index 2, and the substring from index 12 gives "A\B". A Key
                // without the marker is used as it is.
                int doubled = (@"\" + reg.Key).IndexOf(marker, StringComparison.OrdinalIgnoreCase);
                string key = doubled < 0 ? reg.Key : (@"\" + reg.Key).Substring(doubled + marker.Length);
                int indexRoot = sftRegistryRoot.RegisterEntities.FindIndex(r => r.ShortName.ToUpper().Equals(reg.Hive.ToUpper()));

                // For the first record of this hive, create the hive node and parse the whole path
                // beneath it.
                if (indexRoot < 0)
                {
                    SftKeyEntity keyEntity = new SftKeyEntity()
                    {
                        ShortName = reg.Hive,
                        entryType = RegistryEntryType.RegistryKey,
                        Parent = null
                    };
                    sftRegistryRoot.AddKey(keyEntity, true);
                    ParseOsdRegSubKey(keyEntity, key, reg.RegValue, OsdName);
                }
                else
                {
                    // A key with at least two backslashes, such as "A\B\C", is parsed in full from
                    // the hive node, reusing existing levels and creating missing ones.
                    var listWordsKey = key.Split(@"\".ToCharArray());
                    string nameKey;
                    // findKey returns null only when a matched segment is a value node rather than
                    // a key, and then this record is skipped. Otherwise the full path is parsed
                    // again from the hive node.
                    if (listWordsKey.Count() >= 3)
                    {
                        SftKeyEntity key1 = findKey(sftRegistryRoot.RegisterEntities[indexRoot], key);
                        nameKey = listWordsKey[listWordsKey.Count() - 1];
                        if (key1 != null)
                            ParseOsdRegSubKey((SftKeyEntity) sftRegistryRoot.RegisterEntities[indexRoot], key, reg.RegValue, OsdName);
                    }
                    else
                    {
                        // Paths of one or two segments are parsed from the hive node directly;
                        // ParseOsdRegSubKey itself reuses any level that already exists.
                        ParseOsdRegSubKey((SftKeyEntity) sftRegistryRoot.RegisterEntities[indexRoot], key, reg.RegValue, OsdName);
                    }
                }
            }

            return sftRegistryRoot;
        }


        /// <summary>
        /// Follows p one segment at a time through matching child ShortNames, case-insensitively,
        /// and returns the deepest key reached even when later segments are absent. Example: p
        /// "A\B\C" with only A\B present returns the B node. It returns null if the walk reaches an
        /// entry that is not a SftKeyEntity.
        /// </summary>
        private static SftKeyEntity findKey(SftRegisterEntity sftRegisterEntity, string p)
        {
            var arrSplit = p.Split(@"\".ToCharArray());

            SftKeyEntity entity = sftRegisterEntity as SftKeyEntity;

            if (entity != null)
            {
                int indexRoot = entity.RegisterEntities.FindIndex(r => r.ShortName.ToUpper().Equals(arrSplit[0].ToUpper()));
                if (indexRoot >= 0)
                {
                    // Clearing the first segment of "A\B\C" and joining again gives "\B\C",
                    // because string.Join writes null as empty. The leading backslash is then
                    // stripped to leave "B\C" for the next level.
                    arrSplit[0] = null;
                    var stringBuilder = string.Join(@"\", arrSplit);
                    if (stringBuilder.StartsWith(@"\"))
                        stringBuilder = stringBuilder.Substring(1, stringBuilder.Length - 1);
                    return findKey(entity.RegisterEntities[indexRoot], stringBuilder);
                }
                return sftRegisterEntity as SftKeyEntity;
            }

            return null;
        }

        /// <summary>
        /// Adds pathString under parentEntity one segment at a time, then attaches the values to
        /// the final key. Split stops at the first backslash, so the rest of the path is parsed by
        /// the recursive call.
        /// </summary>
        private static void ParseOsdRegSubKey(SftKeyEntity parentEntity, string pathString, List<RegValue> value, string OsdName)
        {
            // Splitting into at most two parts separates the first segment from the rest, for
            // example "A\B\C" into "A" and "B\C".
            var arrSplit = pathString.Split(@"\".ToCharArray(), 2);

            // An empty path adds nothing, not even the values.
            if (string.IsNullOrEmpty(arrSplit[0]) && arrSplit.Count() == 1)
                return;

            // Existing children are matched case-insensitively, so "Software" and "SOFTWARE" share
            // one node.
            int indexRoot = parentEntity.RegisterEntities.FindIndex(r => r.ShortName.ToUpper().Equals(arrSplit[0].ToUpper()));

            if (indexRoot < 0)
            {
                SftKeyEntity childEntryKey = new SftKeyEntity()
                {
                    ShortName = arrSplit[0],
                    Parent = parentEntity,
                    entryType = RegistryEntryType.RegistryKey
                };

                // The new key either becomes the parent for the rest of the path or receives the
                // values when this is the last segment.
                parentEntity.AddKey(childEntryKey, true);

                if (arrSplit.Length == 2 && !string.IsNullOrEmpty(arrSplit[1]))
                {
                    ParseOsdRegSubKey(childEntryKey, arrSplit[1], value, OsdName);
                }
                else
                {
                    // A null value list leaves the final key without values.
                    if (value == null)
                        return;
                    foreach (RegValue val in value)
                    {
                        // Enum.Parse reads REGTYPE case-insensitively, for example "reg_dword". An
                        // unknown name throws here, before the try, so that exception reaches the
                        // caller instead of the log.
                        SftValueEntity valueEntry = new SftValueEntity()
                        {
                            Name = val.Name,
                            entryType = RegistryEntryType.RegistryValue,
                            ValueType = (RegistryDataType)Enum.Parse(typeof(RegistryDataType), val.RegType, true),
                            attributes = VRDAttribs.Reserved2 | VRDAttribs.HasValue | VRDAttribs.NonDefaultValue
                        };

                        try
                        {
                            switch (valueEntry.ValueType)
                            {
                                // DWORD and QWORD text is read as hexadecimal and stored as
                                // decimal: "0000000A" becomes "10". In this branch, null text
                                // becomes "0".
                                case RegistryDataType.REG_DWORD:
                                    valueEntry.ValueStr = val.Value == null ? "0" : Convert.ToUInt32(val.Value, 16).ToString();
                                    break;
                                case RegistryDataType.REG_QWORD:
                                    valueEntry.ValueStr = val.Value == null ? "0" : Convert.ToUInt64(val.Value, 16).ToString();
                                    break;
                                // Line feeds in multi-string text are replaced with
                                // StringHelper.NewLine; null text becomes empty.
                                case RegistryDataType.REG_MULTI_SZ:
                                    valueEntry.ValueStr = val.Value == null ? string.Empty : val.Value.Replace("\n", StringHelper.NewLine);
                                    break;
                                default:
                                    valueEntry.ValueStr = val.Value;
                                    break;
                            }
                        }
                        catch (Exception)
                        {
                            // Text that is not valid hex or is too large for its width, such as
                            // nine hex digits for a DWORD, is logged with the OSD name. The value
                            // is still added, with ValueStr left unassigned by the switch.
                            Log.Error(String.Format(
                                Messages.GetText("CAN_CON_TO_IN_THE_OSD_FIL"), 
                                val.Value, valueEntry.ValueType.ToString(), OsdName));
                        }

                        childEntryKey.AddValue(valueEntry, true);
                    }
                }
            }
            else
            {
                // For an existing key, descend into it with the rest of the path, or attach the
                // values to it when the path ends here.
                if (arrSplit.Length == 2 && !string.IsNullOrEmpty(arrSplit[1]))
                {
                    ParseOsdRegSubKey((SftKeyEntity)parentEntity.RegisterEntities[indexRoot], arrSplit[1], value, OsdName);
                }
                else
                {
                    if (value == null)
                        return;
                    foreach (RegValue val in value)
                    {
                        SftValueEntity valueEntry = new SftValueEntity()
                        {
                            Name = val.Name,
                            entryType = RegistryEntryType.RegistryValue,
                            ValueType = (RegistryDataType)Enum.Parse(typeof(RegistryDataType), val.RegType, true),
                            attributes = VRDAttribs.Reserved2 | VRDAttribs.HasValue | VRDAttribs.NonDefaultValue
                        };

                        try
                        {
                            switch (valueEntry.ValueType)
                            {
                                case RegistryDataType.REG_DWORD:
                                    // These are the same conversions as in the new-key branch, but
                                    // without its null checks. Null DWORD or QWORD text converts
                                    // to 0 through Convert, while null multi-string text throws
                                    // and is logged.
                                    valueEntry.ValueStr = Convert.ToUInt32(val.Value, 16).ToString();
                                    break;
                                case RegistryDataType.REG_QWORD:
                                    valueEntry.ValueStr = Convert.ToUInt64(val.Value, 16).ToString();
                                    break;
                                case RegistryDataType.REG_MULTI_SZ:
                                    valueEntry.ValueStr = val.Value.Replace("\n", StringHelper.NewLine);

                                    break;
                                default:
                                    valueEntry.ValueStr = val.Value;
                                    break;
                            }
                        }
                        catch (Exception)
                        {
                            Log.Error(String.Format(
                                Messages.GetText("CAN_CON_TO_IN_THE_OSD_FIL"), 
                                val.Value, valueEntry.ValueType.ToString(), OsdName));
                        }

                        ((SftKeyEntity)parentEntity.RegisterEntities[indexRoot]).AddValue(valueEntry, true);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the "sft-managed-services" key under rootKey or creates it with the VirtualValue
        /// attribute, so repeated calls reuse one node. The optional service key is then added
        /// beneath it.
        /// </summary>
        public static void createSftManagedServicesKey(SftKeyEntity rootKey, SftKeyEntity service = null)
        {
            SftKeyEntity kServices = rootKey.FindKeyByShortName("sft-managed-services");

            if (kServices == null)
            {
                kServices = new SftKeyEntity
                {
                    ShortName = "sft-managed-services",
                    attributes = VRDAttribs.VirtualValue,
                    entryType = RegistryEntryType.RegistryKey
                };

                rootKey.AddKey(kServices, true);
            }

            if (service != null)
                kServices.AddKey(service, true);
        }

        /// <summary>
        /// Makes sure the shared EntitiesContainer.Entities.Register tree exists and holds
        /// MACHINE\SYSTEM\CurrentControlSet\Services, then returns the Services node. Only missing
        /// levels are created, top down, since each new node is built with its parent.
        /// </summary>
        public static SftKeyEntity createServicesKey()
        {
            if (EntitiesContainer.Entities.Register == null)
            {
                EntitiesContainer.Entities.Register = new SftKeyEntity();
            }

            SftKeyEntity REGISTRY = EntitiesContainer.Entities.Register;

            SftKeyEntity MACHINE = REGISTRY.FindKeyByShortName("MACHINE");
            if (MACHINE == null)
            {
                MACHINE = new SftKeyEntity(@"\REGISTRY\MACHINE", REGISTRY, null);
                REGISTRY.AddKey(MACHINE, true);
            }

            SftKeyEntity SYSTEM = MACHINE.FindKeyByShortName("SYSTEM");
            if (SYSTEM == null)
            {
                SYSTEM = new SftKeyEntity(@"\REGISTRY\MACHINE\SYSTEM", MACHINE, null);
                MACHINE.AddKey(SYSTEM, true);
            }

            SftKeyEntity CurrentControlSet = SYSTEM.FindKeyByShortName("CurrentControlSet");
            if (CurrentControlSet == null)
            {
                CurrentControlSet = new SftKeyEntity(@"\REGISTRY\MACHINE\SYSTEM\CurrentControlSet", SYSTEM, null);
                SYSTEM.AddKey(CurrentControlSet, true);
            }

            SftKeyEntity Services = CurrentControlSet.FindKeyByShortName("Services");
            if (Services == null)
            {
                Services = new SftKeyEntity(@"\REGISTRY\MACHINE\SYSTEM\CurrentControlSet\Services", CurrentControlSet, null);
                CurrentControlSet.AddKey(Services, true);
            }

            return Services;
        }
    }

    /// <summary>
    /// One REGKEY element of an OSD file: its HIVE and KEY attributes, plus the REGVALUE children
    /// that buildTree attaches to the key's last path segment.
    /// </summary>
    [Serializable]
    public class RegKey
    {
        [XmlAttribute("HIVE")]
        public string Hive { get; set; }

        [XmlAttribute("KEY")]
        public string Key { get; set; }

        [XmlElement("REGVALUE")]
        public List<RegValue> RegValue { get; set; }

        public RegKey()
        {
            // After construction RegValue is an empty list rather than null.
            RegValue = new List<RegValue>();
        }
    }

    /// <summary>
    /// One value: REGTYPE names a RegistryDataType member, and the element text holds the data, in
    /// hexadecimal for DWORD and QWORD and separated by line feeds for multi-strings.
    /// </summary>
    [Serializable]
    [XmlType("REGVALUE")]
    public class RegValue
    {
        [XmlAttribute("REGTYPE")]
        public string RegType { get; set; }

        [XmlAttribute("NAME")]
        public string Name { get; set; }

        [XmlText]
        public string Value { get; set; }
    }
}
