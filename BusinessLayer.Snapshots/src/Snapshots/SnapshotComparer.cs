using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using IWshRuntimeLibrary;

namespace BusinessLayer.Snapshots.Snapshots
{
    /// <summary>
    /// Compares two snapshots already taken into the capture diff that the App-V Generator opens
    /// (the diffFile XML: localdrives, services, registry). "si" tells what happened to an entry:
    /// 1 deleted, 2 added, 3 changed or already there. Deleted files are left out, and so is every
    /// path that a line of a checked filter file names (a folder, file or registry key, environment
    /// variables expanded; lines starting with ";" are comments). A changed INI file goes through
    /// IniFileParser against its copy from the first snapshot: when no section or key changed it is
    /// left out, else its key changes are kept under "inifiles".
    /// </summary>
    internal class SnapshotComparer
    {
        private static readonly char[] Separators = { '\\', '/' };

        private readonly SnapshotData before;
        private readonly SnapshotData after;
        private readonly string folder;
        private readonly List<string> filters;
        private readonly HashSet<string> oldPaths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> newKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, XElement> elements = new Dictionary<string, XElement>(StringComparer.OrdinalIgnoreCase);
        private readonly XElement localDrives = new XElement("localdrives");
        private readonly XElement services = new XElement("services");
        private readonly XElement registry = new XElement("registry");
        private readonly XElement iniFiles = new XElement("inifiles");

        internal SnapshotComparer(SnapshotData before, SnapshotData after, ExclusionList exclusions, string folder)
        {
            this.before = before;
            this.after = after;
            this.folder = folder;
            filters = (exclusions ?? new ExclusionList()).Files.Where(File.Exists).SelectMany(File.ReadAllLines)
                .Select(line => Environment.ExpandEnvironmentVariables(line.Trim()).TrimEnd('\\'))
                .Where(line => line.Length > 0 && !line.StartsWith(";")).ToList();
        }

        internal XDocument Compare()
        {
            CompareFiles();
            CompareRegistry();
            var oldServices = new HashSet<string>(before.Services.Select(s => s.Name), StringComparer.OrdinalIgnoreCase);
            foreach (var service in after.Services.Where(s => !oldServices.Contains(s.Name)))
            {
                services.Add(new XElement("service", Attribute("name", service.Name), Attribute("display_name", service.DisplayName),
                                          Attribute("description", service.Description), Attribute("start_mode", service.StartMode),
                                          Attribute("error_control", service.ErrorControl), Attribute("path_name", service.PathName),
                                          new XAttribute("si", 2), new XAttribute("incl", true)));
            }
            return new XDocument(new XElement("diffFile", localDrives, services, registry, iniFiles));
        }

        /// <summary>
        /// Writes the diff as the App-V Generator writes its own: UTF-16, no declaration.
        /// </summary>
        internal static void Save(XDocument diff, string path)
        {
            var settings = new XmlWriterSettings { OmitXmlDeclaration = true, Encoding = Encoding.Unicode, Indent = true };
            using (var writer = XmlWriter.Create(path, settings))
            {
                diff.Save(writer);
            }
        }

        private void CompareFiles()
        {
            oldPaths.UnionWith(before.Dirs);
            var oldFiles = new Dictionary<string, SnapshotFile>(StringComparer.OrdinalIgnoreCase);
            foreach (var file in before.Files)
            {
                oldFiles[file.Path] = file;
            }

            foreach (var dir in after.Dirs.Where(d => !oldPaths.Contains(d) && !Excluded(d)))
            {
                Node(dir, "dir", localDrives);
            }

            foreach (var file in after.Files)
            {
                SnapshotFile old;
                oldFiles.TryGetValue(file.Path, out old);
                if ((old != null && old.Size == file.Size && old.Modified == file.Modified) || Excluded(file.Path) || !IniChanged(file, old))
                {
                    continue;
                }

                string name;
                var element = new XElement("file", new XAttribute("name", Name(file.Path, out name)), new XAttribute("id", name.ToLowerInvariant()),
                                           new XAttribute("type", Path.GetExtension(name).TrimStart('.').ToLowerInvariant()),
                                           new XAttribute("size", file.Size),
                                           new XAttribute("md", new DateTime(file.Modified).ToString("ssmmHHddMMyyyy", CultureInfo.InvariantCulture)),
                                           new XAttribute("si", old == null ? 2 : 3), new XAttribute("incl", 1));
                if (name.EndsWith(".lnk", StringComparison.OrdinalIgnoreCase))
                {
                    element.Add(Shortcut(file.Path));
                }
                Node(Parent(file.Path, out name), "dir", localDrives).Add(element);
            }
        }

        private void CompareRegistry()
        {
            oldPaths.Clear();
            oldPaths.UnionWith(before.Keys);
            newKeys.UnionWith(after.Keys);
            foreach (var key in after.Keys.Where(k => !oldPaths.Contains(k) && !Excluded(k)))
            {
                Node(key, "key", registry);
            }

            string name;
            // Of a deleted branch only its top key is written.
            foreach (var key in before.Keys.Where(k => !newKeys.Contains(k) && !Excluded(k) && newKeys.Contains(Parent(k, out name) ?? string.Empty)))
            {
                Node(key, "key", registry);
            }

            var oldValues = new Dictionary<string, SnapshotValue>(StringComparer.OrdinalIgnoreCase);
            foreach (var value in before.Values)
            {
                oldValues[value.Key + "\0" + value.Name] = value;
            }

            foreach (var value in after.Values)
            {
                SnapshotValue old;
                var id = value.Key + "\0" + value.Name;
                if (oldValues.TryGetValue(id, out old))
                {
                    oldValues.Remove(id);
                    if (old.Type == value.Type && old.Data == value.Data)
                    {
                        continue;
                    }
                }
                AddValue(value, 2);
            }

            foreach (var value in oldValues.Values.Where(v => newKeys.Contains(v.Key)))
            {
                AddValue(value, 1);
            }
        }

        private void AddValue(SnapshotValue value, int si)
        {
            if (!Excluded(value.Key))
            {
                Node(value.Key, "key", registry).Add(new XElement("value", new XAttribute("name", value.Name), new XAttribute("id", value.Name.ToLowerInvariant()),
                                                                  new XAttribute("type", value.Type), new XAttribute("enc", value.Encoded),
                                                                  new XAttribute("si", si), new XAttribute("incl", 1), value.Data));
            }
        }

        /// <summary>
        /// The element of a folder or key, made with its parents on first use. A root is "already
        /// there"; below it, si comes from the old (oldPaths) and, for keys, the new snapshot.
        /// </summary>
        private XElement Node(string path, string tag, XElement root)
        {
            XElement element;
            if (elements.TryGetValue(path, out element))
            {
                return element;
            }

            string name;
            var parent = Parent(path, out name);
            int si = parent == null || (oldPaths.Contains(path) && (tag == "dir" || newKeys.Contains(path))) ? 3 : oldPaths.Contains(path) ? 1 : 2;
            element = new XElement(tag, new XAttribute("path", name), new XAttribute("id", name.ToLowerInvariant()),
                                   new XAttribute("si", si), new XAttribute("incl", 1));
            (parent == null ? root : Node(parent, tag, root)).Add(element);
            elements[path] = element;
            return element;
        }

        /// <summary>
        /// "C:\a\b" gives "C:\a" and name "b", "C:\a" gives "C:\", "HKEY_CURRENT_USER\a" gives
        /// "HKEY_CURRENT_USER", and a root ("C:\", "/", "HKEY_CURRENT_USER") gives null with the root
        /// itself as name.
        /// </summary>
        private static string Parent(string path, out string name)
        {
            name = path;
            int i = path.LastIndexOfAny(Separators);
            if (i < 0 || i == path.Length - 1)
            {
                return null;
            }
            name = path.Substring(i + 1);
            var parent = path.Substring(0, i);
            return parent.IndexOfAny(Separators) < 0 && (parent.Length == 0 || parent.EndsWith(":")) ? parent + path[i] : parent;
        }

        private static string Name(string path, out string name)
        {
            Parent(path, out name);
            return name;
        }

        private bool Excluded(string path)
        {
            return filters.Any(f => path.StartsWith(f, StringComparison.OrdinalIgnoreCase)
                                    && (path.Length == f.Length || Array.IndexOf(Separators, path[f.Length]) >= 0));
        }

        private bool IniChanged(SnapshotFile file, SnapshotFile old)
        {
            if (!file.Path.EndsWith(".ini", StringComparison.OrdinalIgnoreCase) || (old != null && old.Copy == null))
            {
                return true;
            }

            var element = new XElement("inifile", new XAttribute("path", file.Path));
            var first = old == null ? null : Path.Combine(folder, "txt_files", old.Copy);
            if (!IniFileParser.CompareIniFiles(first, file.Path, element, "ini", folder))
            {
                return true;
            }
            if (element.HasElements)
            {
                iniFiles.Add(element);
            }
            return element.HasElements || old == null;
        }

        /// <summary>
        /// Target, icon, working folder and arguments of a new or changed shortcut, which the App-V
        /// Generator needs to make its OSD file.
        /// </summary>
        private static XElement Shortcut(string path)
        {
            var link = (IWshShortcut)new WshShellClass().CreateShortcut(path);
            var icon = link.IconLocation;
            if (string.IsNullOrEmpty(icon) || icon.StartsWith(","))
            {
                icon = link.TargetPath + ",0";
            }
            var arguments = string.IsNullOrEmpty(link.Arguments) ? new string[0]
                            : Regex.Matches(link.Arguments, "\"[^\"]*\"|\\S+").Cast<Match>().Select(m => m.Value).ToArray();
            return new XElement("shortcut", Attribute("target", link.TargetPath), Attribute("icon_path", icon),
                                Attribute("work_dir", link.WorkingDirectory),
                                arguments.Select((a, i) => new XElement("argument", new XAttribute("pos", i + 1),
                                                                        new XAttribute("quotes", a.StartsWith("\"") && a.EndsWith("\"") ? 1 : 0),
                                                                        a.Trim('"'))));
        }

        private static XAttribute Attribute(string name, string value)
        {
            return string.IsNullOrEmpty(value) ? null : new XAttribute(name, value);
        }
    }
}
