/*
 * Models a registry key node that nests child keys and values as repeated key and value elements.
 * The Path and ID setters expand a bare hive abbreviation such as hklm into its full hive name,
 * Path in upper case and ID in lower case, so documents may use either form. The constructor
 * starts with empty Keys and Values lists and Include at 1, so a key parsed without children or an
 * incl attribute still has usable defaults.
 */
namespace Tordadex.Sft.DiffSettings
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml.Serialization;
    using Tordadex.Sft.Helpers;

    [Serializable]
    public class RegKey
    {
        /// <summary>
        /// Backing fields let the setters rewrite the incoming value before storing it.
        /// </summary>
        private String _path;
        private String _id;

        [XmlElement("key")]
        public List<RegKey> Keys { get; set; }

        [XmlElement("value")]
        public List<RegValue> Values { get; set; }

        [XmlAttribute("path")]
        public String Path
        {
            get { return _path; }
            set
            {
                // Assigning the value already stored does nothing; any other value must not be
                // null, because its Length is read next.
                if (_path != value)
                {
                    //replacing short hives with full names
                    if (value.Length < 5 && value.StartsWith("hk", StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Only values of at most four characters starting with hk reach this
                        // chain, so hklm is passed to StringHelper.ReplaceString with
                        // HKEY_LOCAL_MACHINE, while a longer path like hklm\Software skips it and
                        // is stored unchanged.
                        if (value.StartsWith("hkcr", StringComparison.CurrentCultureIgnoreCase))
                        {
                            _path = StringHelper.ReplaceString(value, "hkcr", "HKEY_CLASSES_ROOT",
                                                               StringComparison.CurrentCultureIgnoreCase);
                        }
                        else
                        {
                            if (value.StartsWith("hkcu", StringComparison.CurrentCultureIgnoreCase))
                            {
                                _path = StringHelper.ReplaceString(value, "hkcu", "HKEY_CURRENT_USER",
                                                                   StringComparison.CurrentCultureIgnoreCase);
                            }
                            else
                            {
                                if (value.StartsWith("hklm", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    _path = StringHelper.ReplaceString(value, "hklm", "HKEY_LOCAL_MACHINE",
                                                                       StringComparison.CurrentCultureIgnoreCase);
                                }
                                else
                                {
                                    // A short hk value matching none of the four abbreviations,
                                    // such as hkx, sets nothing, so the previously stored path
                                    // remains.
                                    if (value.StartsWith("hku", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        _path = StringHelper.ReplaceString(value, "hku", "HKEY_USERS",
                                                                           StringComparison.CurrentCultureIgnoreCase);
                                    }
                                }
                            }
                        }
                    }
                    else
                        _path = value;
                }
            }
        }

        [XmlAttribute("id")]
        public String ID
        {
            get { return _id; }
            set
            {
                // Same rules as Path: equal values are ignored and a differing value must not be
                // null.
                if (_id != value)
                {
                    //replacing short hives with full names
                    if (value.Length < 5 && value.StartsWith("hk", StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (value.StartsWith("hkcr", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // ID uses the same four abbreviations but lower-case full names, so
                            // hkcr is rewritten with hkey_classes_root.
                            _id = StringHelper.ReplaceString(value, "hkcr", "hkey_classes_root",
                                                             StringComparison.CurrentCultureIgnoreCase);
                        }
                        else
                        {
                            if (value.StartsWith("hkcu", StringComparison.CurrentCultureIgnoreCase))
                            {
                                _id = StringHelper.ReplaceString(value, "hkcu", "hkey_current_user",
                                                                 StringComparison.CurrentCultureIgnoreCase);
                            }
                            else
                            {
                                if (value.StartsWith("hklm", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    _id = StringHelper.ReplaceString(value, "hklm", "hkey_local_machine",
                                                                     StringComparison.CurrentCultureIgnoreCase);
                                }
                                else
                                {
                                    // As with Path, an unmatched short hk value leaves the
                                    // previous ID in place.
                                    if (value.StartsWith("hku", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        _id = StringHelper.ReplaceString(value, "hku", "hkey_users",
                                                                         StringComparison.CurrentCultureIgnoreCase);
                                    }
                                }
                            }
                        }
                    }
                    else
                        _id = value;
                }
            }
        }

        /// <summary>
        /// Si and Include are Byte here, unlike the Int32 and Int16 attributes of Dir and File.
        /// </summary>
        [XmlAttribute("si")]
        public Byte Si { get; set; }

        [XmlAttribute("incl")]
        public Byte Include { get; set; }

        public RegKey()
        {
            // Lists are created up front so callers can add children without null checks.
            Keys = new List<RegKey>();
            Values = new List<RegValue>();
            Include = 1;
        }
    }
}
