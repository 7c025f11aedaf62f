using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Tordadex.Sft.Helpers.HelperForms;
using Tordadex.Sft.Process;
using Tordadex.Sft.Process.HelperEnums;
using Tordadex.Sft.Threading;

namespace Tordadex.Sft.Helpers
{
    /// <summary>
    /// How a .reg file stands to the package's virtual registry. Both write and read Registry
    /// Editor 5.00 text with the real hive names.
    /// </summary>
    public enum RegType
    {
        /// <summary>
        /// What the real registry holds: deleted keys and values are left out, deletions in a
        /// file are skipped.
        /// </summary>
        Reg50,
        /// <summary>
        /// The virtual registry with its deletions: deleted keys are written as [-key] and
        /// deleted values as "name"=-, and are read back as deleted entries.
        /// </summary>
        Virtual
    }

    public static class RegistryHelper
    {
        private const string CurrentUserSid = "%SFT_SID%";

        /// <summary>
        /// Set by the editor: in normal mode registry key names are built anew on every read.
        /// </summary>
        public static bool NormalMode { get; set; }

        /// <summary>
        /// The virtual registry root of a hive named in a capture diff: HKEY_LOCAL_MACHINE gives
        /// MACHINE, HKEY_CURRENT_USER USER, HKEY_USERS USERS; other names stay as they are.
        /// </summary>
        public static string GetRegisterKeyName(string path)
        {
            string hive = path.Split('\\')[0];
            if (hive.Equals("HKEY_LOCAL_MACHINE", StringComparison.OrdinalIgnoreCase))
                return "MACHINE";
            if (hive.Equals("HKEY_CURRENT_USER", StringComparison.OrdinalIgnoreCase))
                return "USER";
            if (hive.Equals("HKEY_USERS", StringComparison.OrdinalIgnoreCase))
                return "USERS";
            return hive;
        }

        /// <summary>
        /// Turns a virtual registry path into the real one: \REGISTRY\MACHINE\X gives
        /// HKEY_LOCAL_MACHINE\X, \REGISTRY\USER\%SFT_SID%\X HKEY_CURRENT_USER\X and
        /// \REGISTRY\USER\S-1-5-18\X HKEY_USERS\S-1-5-18\X. Other paths come back without their
        /// leading backslash.
        /// </summary>
        public static string GetRegistryPathFromVrg(string vrgPath)
        {
            var parts = new List<string>(vrgPath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries));
            if (parts.Count > 1 && parts[0].Equals("REGISTRY", StringComparison.OrdinalIgnoreCase))
            {
                parts.RemoveAt(0);
                if (parts[0].Equals("MACHINE", StringComparison.OrdinalIgnoreCase))
                {
                    parts[0] = "HKEY_LOCAL_MACHINE";
                }
                else if (parts[0].Equals("USER", StringComparison.OrdinalIgnoreCase))
                {
                    parts[0] = "HKEY_USERS";
                    if (parts.Count > 1 && parts[1].Equals(CurrentUserSid, StringComparison.OrdinalIgnoreCase))
                    {
                        parts.RemoveAt(0);
                        parts[0] = "HKEY_CURRENT_USER";
                    }
                }
            }
            return string.Join("\\", parts.ToArray());
        }

        /// <summary>
        /// The path of the virtual registry, below \REGISTRY, that a real registry path is kept
        /// under; the inverse of GetRegistryPathFromVrg.
        /// </summary>
        private static List<string> GetVrgPathFromRegistry(string regPath)
        {
            var parts = new List<string>(regPath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries));
            switch (parts[0].ToUpperInvariant())
            {
                case "HKEY_LOCAL_MACHINE":
                case "HKLM":
                    parts[0] = "MACHINE";
                    break;
                case "HKEY_CLASSES_ROOT":
                case "HKCR":
                    parts[0] = "Classes";
                    parts.InsertRange(0, new[] { "MACHINE", "SOFTWARE" });
                    break;
                case "HKEY_CURRENT_USER":
                case "HKCU":
                    parts[0] = CurrentUserSid;
                    parts.Insert(0, "USER");
                    break;
                case "HKEY_USERS":
                case "HKU":
                    parts[0] = "USER";
                    break;
                case "REGISTRY":
                    parts.RemoveAt(0);
                    break;
            }
            return parts;
        }

        /// <summary>
        /// One value as a line of a .reg file, e.g. "Path"="C:\\App" or @=dword:00000001. A
        /// deleted value gives "Path"=- for the virtual registry and an empty line otherwise.
        /// </summary>
        public static string ConvertSftToRegValue(SftValueEntity value, RegType type)
        {
            string name = value.HasParent ? value.ShortName : value.Name;
            name = string.IsNullOrEmpty(name) || name.Equals("(Default)", StringComparison.OrdinalIgnoreCase)
                       ? "@"
                       : "\"" + Escape(name) + "\"";
            if (value.IsDeleted)
            {
                return type == RegType.Virtual ? name + "=-" : string.Empty;
            }

            object data = value.Value;
            switch (value.ValueType)
            {
                case RegistryDataType.REG_SZ:
                    return name + "=\"" + Escape(Convert.ToString(data)) + "\"";
                case RegistryDataType.REG_DWORD:
                    return name + "=dword:" + Convert.ToUInt32(data).ToString("x8");
                case RegistryDataType.REG_QWORD:
                    return name + "=hex(b):" + HexList(BitConverter.GetBytes(Convert.ToUInt64(data)));
                case RegistryDataType.REG_EXPAND_SZ:
                    return name + "=hex(2):" + HexList(Encoding.Unicode.GetBytes(Convert.ToString(data) + "\0"));
                case RegistryDataType.REG_MULTI_SZ:
                    var strings = data as string[] ?? new[] { Convert.ToString(data) };
                    string multi = string.Concat(strings.Where(s => s.Length > 0).Select(s => s + "\0").ToArray()) + "\0";
                    return name + "=hex(7):" + HexList(Encoding.Unicode.GetBytes(multi));
                case RegistryDataType.REG_BINARY:
                    return name + "=hex:" + HexList(data as byte[] ?? new byte[0]);
                default:
                    byte[] bytes = data as byte[] ?? Encoding.Unicode.GetBytes(Convert.ToString(data));
                    return name + "=hex(" + ((int)value.ValueType).ToString("x") + "):" + HexList(bytes);
            }
        }

        /// <summary>
        /// The key and all its subkeys as .reg text, each key after an empty line. Without a
        /// licence the values stop once count reaches limit; count goes on across calls.
        /// </summary>
        public static string ExportKeyToRegFile(SftKeyEntity key, RegType type, bool licensed, ref int count, uint limit)
        {
            var text = new StringBuilder();
            ExportKey(key, type, licensed, ref count, limit, text);
            return text.ToString();
        }

        private static bool ExportKey(SftKeyEntity key, RegType type, bool licensed, ref int count, uint limit, StringBuilder text)
        {
            if (BgWorkersSft.ThreadCancel())
            {
                return false;
            }
            if (key.IsDeleted)
            {
                if (type == RegType.Virtual)
                {
                    text.Append(StringHelper.NewLine + "[-" + GetRegistryPathFromVrg(key.Name) + "]" + StringHelper.NewLine);
                }
                return true;
            }

            if (key.HasParent)
            {
                text.Append(StringHelper.NewLine + "[" + GetRegistryPathFromVrg(key.Name) + "]" + StringHelper.NewLine);
            }
            foreach (var value in key.RegisterEntities.OfType<SftValueEntity>())
            {
                if (!licensed && count >= limit)
                {
                    return false;
                }
                string line = ConvertSftToRegValue(value, type);
                if (line.Length > 0)
                {
                    text.Append(line + StringHelper.NewLine);
                    count++;
                }
            }
            foreach (var subKey in key.RegisterEntities.OfType<SftKeyEntity>())
            {
                if (!ExportKey(subKey, type, licensed, ref count, limit, text))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads a REGEDIT4 or Registry Editor 5.00 file into the virtual registry under root
        /// (\REGISTRY), making the keys that are missing. A value that is there already is
        /// replaced, skipped or added under a new name as the user answers in a dialog owned by
        /// owner (replaced without owner); Cancel ends the import. Without a licence the import
        /// stops once count reaches limit; count goes on across calls.
        /// </summary>
        public static void ImportRegistryFromRegFile(string fileName, SftKeyEntity root, RegType type, Window owner, bool licensed, ref int count, uint limit)
        {
            var lines = File.ReadAllLines(fileName, Encoding.Default);
            string header = lines.Length > 0 ? lines[0].Trim() : string.Empty;
            bool unicode = header == "Windows Registry Editor Version 5.00";
            if (!unicode && header != "REGEDIT4")
            {
                throw new InvalidDataException(fileName + ": no REGEDIT4 or Windows Registry Editor Version 5.00 header");
            }

            SftKeyEntity key = null;
            var mode = ApplyMode.None;
            for (int i = 1; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                while (line.EndsWith("\\") && i + 1 < lines.Length)
                {
                    line = line.Substring(0, line.Length - 1) + lines[++i].Trim();
                }

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    bool deleted = line.StartsWith("[-");
                    key = deleted && type == RegType.Reg50 ? null : GetOrAddKey(root, line.Substring(deleted ? 2 : 1, line.Length - (deleted ? 3 : 2)));
                    if (key != null && deleted)
                    {
                        key.IsDeleted = true;
                    }
                }
                else if (key != null && (line.StartsWith("\"") || line.StartsWith("@")))
                {
                    if (!licensed && count >= limit)
                    {
                        return;
                    }
                    var value = ParseValue(line, unicode);
                    if (value.IsDeleted && type == RegType.Reg50)
                    {
                        continue;
                    }

                    if (key.HasValue(value.Name) >= 0)
                    {
                        var answer = mode;
                        if (mode != ApplyMode.ReplaceAll && mode != ApplyMode.SkipAll && mode != ApplyMode.RenameAll)
                        {
                            answer = owner == null ? ApplyMode.Replace : AskExisting(owner, key, value.Name);
                            if (answer == ApplyMode.ReplaceAll || answer == ApplyMode.SkipAll || answer == ApplyMode.RenameAll)
                            {
                                mode = answer;
                            }
                        }
                        if (answer == ApplyMode.Cancel)
                        {
                            return;
                        }
                        if (answer == ApplyMode.Skip || answer == ApplyMode.SkipAll)
                        {
                            continue;
                        }
                        if (answer == ApplyMode.Rename || answer == ApplyMode.RenameAll)
                        {
                            int n = 1;
                            while (key.HasValue(string.Format("{0} ({1})", value.Name, n)) >= 0)
                            {
                                n++;
                            }
                            value.Name = string.Format("{0} ({1})", value.Name, n);
                        }
                        else
                        {
                            key.RemoveValueByname(value.Name, false);
                        }
                    }
                    key.AddValue(value, false);
                    count++;
                }
            }
        }

        private static ApplyMode AskExisting(Window owner, SftKeyEntity key, string valueName)
        {
            return (ApplyMode)owner.Dispatcher.Invoke(new Func<ApplyMode>(() =>
            {
                var dialog = new RegistryExistDialog
                {
                    Owner = owner,
                    Message = string.Format("The value \"{0}\" is already in the key \"{1}\".", valueName, GetRegistryPathFromVrg(key.Name))
                };
                return dialog.ShowDialog() == true ? dialog.Mode : ApplyMode.Cancel;
            }));
        }

        private static SftKeyEntity GetOrAddKey(SftKeyEntity root, string regPath)
        {
            var key = root;
            foreach (string name in GetVrgPathFromRegistry(regPath))
            {
                var subKey = key.FindKeyByShortName(name);
                if (subKey == null)
                {
                    subKey = new SftKeyEntity(name, key);
                    key.AddKey(subKey, false);
                }
                key = subKey;
            }
            return key;
        }

        /// <summary>
        /// One value line, joined from its continuation lines, as the tree keeps it: strings,
        /// uint for dword, ulong for hex(b), string[] for hex(7), bytes for the rest.
        /// </summary>
        private static SftValueEntity ParseValue(string line, bool unicode)
        {
            int end = 1;
            string name = line[0] == '"' ? Unquote(line, ref end) : string.Empty;

            var value = new SftValueEntity
            {
                Name = name,
                entryType = RegistryEntryType.RegistryValue,
                attributes = VRDAttribs.Reserved2 | VRDAttribs.HasValue | VRDAttribs.NonDefaultValue,
                ValueType = RegistryDataType.REG_SZ
            };
            string data = line.Substring(end + 1);
            if (data == "-")
            {
                value.IsDeleted = true;
            }
            else if (data.StartsWith("\""))
            {
                int start = 1;
                value.Value = Unquote(data, ref start);
            }
            else if (data.StartsWith("dword:", StringComparison.OrdinalIgnoreCase))
            {
                value.ValueType = RegistryDataType.REG_DWORD;
                value.Value = uint.Parse(data.Substring(6), NumberStyles.HexNumber);
            }
            else
            {
                int colon = data.IndexOf(':');
                string kind = data.Substring(0, colon);
                value.ValueType = kind.Length > 3 ? (RegistryDataType)int.Parse(kind.Substring(4, kind.Length - 5), NumberStyles.HexNumber) : RegistryDataType.REG_BINARY;
                byte[] bytes = data.Substring(colon + 1).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                                   .Select(b => byte.Parse(b.Trim(), NumberStyles.HexNumber)).ToArray();
                string text = unicode ? Encoding.Unicode.GetString(bytes) : Encoding.Default.GetString(bytes);
                switch (value.ValueType)
                {
                    case RegistryDataType.REG_SZ:
                    case RegistryDataType.REG_EXPAND_SZ:
                        value.Value = text.TrimEnd('\0');
                        break;
                    case RegistryDataType.REG_MULTI_SZ:
                        value.Value = text.Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
                        break;
                    case RegistryDataType.REG_DWORD:
                        value.Value = BitConverter.ToUInt32(bytes, 0);
                        break;
                    case RegistryDataType.REG_QWORD:
                        value.Value = BitConverter.ToUInt64(bytes, 0);
                        break;
                    default:
                        value.Value = bytes;
                        break;
                }
            }
            return value;
        }

        /// <summary>
        /// The text of a quoted .reg string whose first character is at index, with \\ and \"
        /// unescaped; index ends after the closing quote.
        /// </summary>
        private static string Unquote(string line, ref int index)
        {
            var text = new StringBuilder();
            for (; line[index] != '"'; index++)
            {
                text.Append(line[index] == '\\' ? line[++index] : line[index]);
            }
            index++;
            return text.ToString();
        }

        private static string Escape(string text)
        {
            return text.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        private static string HexList(byte[] bytes)
        {
            return string.Join(",", bytes.Select(b => b.ToString("x2")).ToArray());
        }
    }
}
