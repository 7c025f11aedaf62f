/*
 * Reads a REGEDIT4 or version 5.00 .reg file line by line into a tree of RegistryKeyNode roots,
 * then flattens that tree into RegistryEntry records. ParseRegFile builds a fresh key chain for
 * each [key] header and attaches the value lines that follow to the deepest node of that chain.
 * Each chain is merged into RootKeys when the next header or the end of the file is reached, so
 * repeated or overlapping headers end up in one tree. After the last line, FillRegistryEnriesList
 * walks that tree to fill RegistryEntriesList. Lines that fit no pattern go into ErrorList rather
 * than stopping the parse.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using VALVINEX.Common.RegFileParser.Exceptions;
using VALVINEX.Common.RegFileParser.RegistryNodes;
using System.Text.RegularExpressions;

namespace VALVINEX.Common.RegFileParser
{
    public class RegistryParser
    {
        private const string RegistryEditorVersion4 = "REGEDIT4";
        private const string RegistryEditorVersion5 = "Windows Registry Editor Version 5.00";

        /// <summary>
        /// Splits a value line into three parts: a quoted name with backslash escapes, or @; an
        /// optional dword, hex or hex(n) type before the colon; and the rest as value. For example,
        /// "Count"=dword:0000000a gives the name "Count" with its quotes, the type dword and the
        /// value 0000000a. Matching ignores case.
        /// </summary>
        private static readonly Regex rxValue = new Regex(
            "^(?<name>\"(?:[^\"\\\\]|\\\\.)+\"|@)=((?<type>dword|hex(|\\([\\da-f]+\\))):)?(?<value>.*)$",
            RegexOptions.CultureInvariant | RegexOptions.Compiled | RegexOptions.IgnoreCase);

        /// <summary>
        /// Optional callback, called with the deepest key name each time a finished chain is merged
        /// because a new header starts; it is not called for the last chain.
        /// </summary>
        public Action<string> UpdateProgressBarMessage;

        public RegistryParser()
        {
            RootKeys = new List<RegistryKeyNode>();
            RegistryEntriesList = new List<RegistryEntry>();
            ErrorList = new List<string>();
        }

        public List<string> ErrorList { get; private set; }

        public static Regex RxValue
        {
            get
            {
                return rxValue;
            }
        }

        public List<RegistryKeyNode> RootKeys { get; private set; }

        public List<RegistryEntry> RegistryEntriesList { get; private set; }

        public ReadOnlyCollection<RegistryKeyNode> GetAllKeys(Func<RegistryKeyNode, bool> condition = null)
        {
            var keys = new List<RegistryKeyNode>();
            foreach (RegistryKeyNode rootKey in this.RootKeys)
            {
                if (condition == null || condition(rootKey))
                {
                    keys.Add(rootKey);
                }

                keys.AddRange(rootKey.GetAllSubkeys(condition));
            }

            return keys.AsReadOnly();
        }

        public ReadOnlyCollection<RegistryEntry> GetRegistryEntriesList()
        {
            if (this.RegistryEntriesList == null)
            {
                return new List<RegistryEntry>().AsReadOnly();
            }

            return this.RegistryEntriesList.AsReadOnly();
        }

        public ReadOnlyCollection<RegistryValueNode> GetValues()
        {
            if (this.RootKeys == null)
            {
                return new List<RegistryValueNode>().AsReadOnly();
            }

            // Collects every value depth-first, each key's own values before those of its subkeys.
            return this.GetValues(this.RootKeys).AsReadOnly();
        }

        /// <summary>
        /// RootKeys and RegistryEntriesList hold the last file parsed; ErrorList keeps the errors of
        /// every file parsed, each naming its file.
        /// </summary>
        public void ParseRegFile(string path)
        {
            // A null or empty path raises NullReferenceException and a missing file raises
            // RegistryFileNotFoundException, both before any state is cleared.
            if (string.IsNullOrEmpty(path))
            {
                throw new NullReferenceException("The file path is null or empty.");
            }

            if (!File.Exists(path))
            {
                throw new RegistryFileNotFoundException(string.Format("Registry file \"{0}\" has not been found.", path));
            }

            // From here on RootKeys and RegistryEntriesList hold only this file's data, even if
            // parsing then fails part-way.
            RootKeys.Clear();
            RegistryEntriesList.Clear();
            string fileName = Path.GetFileName(path);
            RegistryKeyNode rootKey = null;

            Regex rxKey = new Regex("^\\[(?<path>.+)\\]$", RegexOptions.Compiled); // e.g. [HKEY_CLASSES_ROOT\\AGSStructure.AGSSearch3DS], [-HKEY_CURRENT_USER\\Control Panel\\Accessibility]

            // e.g. "ShortcutPath"=hex(2):25,00,53,00,79,00,73,00,74,00,65,00,6d,00,52,00,6f,00,6f,00,74,00,25,00,5c,
            //      00,73,00,79,00,73,00,74,00,65,00,6d,00,33,00,32,00,5c,00,4d,00,73,00,43,00,6f,00,6e,00,66,00,69,00,67,
            //      00,2e,00,65,00,78,00,65,00,00,00,\
            //      00,25,00,53,00,79,00,73,00,74,00,65,00,6d,00,52,00,6f,00,6f,00,74,00,25,00,5c,00,73,00,79,00,73,00,74,
            //      00,65,00,6d,00,33,00,32,00,5c,00,6f,00,6f,00,62,00,65,00,2e,00,64,00,6c,00,6c,00,00,00,\
            //      00,25,00,53,00,79,00,73,00,74,00,65,00,6d,00,52,00,6f,00,6f,00,74,00,25,00,5c,00,53,00,79,00,73,00,
            //      57,00,4f,00,57,00,36,00,34,00,5c,00,63,00,6f,00,6d,00,70,00,61,00,63,00,74,00,2e,00,64,00,6c,00,6c,00,
            //      00,00
            string nextLine = @"^([\da-f]{2},)+\\$"; // [start]: e.g. \ after "ShortcutPath"=hex(2):25,00,53,00,79,00,73,00,74,00,65,00,6d,00,52,00,6f,00,6f,00,74,00,25,00,5c,
                                                  // [end]: e.g. and 00,00,\
            
            Regex rxNextLine = new Regex(nextLine, RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            // rxNextLine2 has no start anchor, so it finds a value line whose data ends in a hex
            // pair, a comma and a backslash. rxNextLine is anchored at both ends and accepts only
            // continuation lines made entirely of such pairs.
            Regex rxNextLine2 = new Regex(@"([\da-f]{2},)+\\$", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            // Passing true lets StreamReader pick the encoding from a byte order mark, e.g.
            // UTF-16; without a mark it reads UTF-8.
            TextReader reader = new StreamReader(path, true);

            var regEditVersion = 0;
            var header = reader.ReadLine();
            // The first line, read after any byte order mark, must equal one of the two headers
            // exactly. The version found is passed to every value so that hex strings are decoded
            // for it. A bad header throws outside the try, so it is not wrapped in
            // RegistryFileNotParsedException.
            switch (header)
            {
                case RegistryEditorVersion4:
                    regEditVersion = 4;
                    break;
                case RegistryEditorVersion5:
                    regEditVersion = 5;
                    break;
                default:
                    reader.Dispose();
                    throw new WrongRegistryEditorVersionException("Header of registry file is incorrect.");
            }

            try
            {
                int line = 1;
                string currentLine;
                do
                {
                    line++;
                    currentLine = reader.ReadLine();
                    if (currentLine != null)
                    {
                        currentLine = currentLine.Trim();
                        if (rxKey.IsMatch(currentLine))
                        {
                            if (rootKey != null)
                            {
                                // A new header closes the previous chain, whose root is merged
                                // into RootKeys before the new chain starts.
                                this.AddKey(rootKey.Root);
                                if (UpdateProgressBarMessage != null)
                                {
                                    UpdateProgressBarMessage(string.Format("Parsing key {0}...", rootKey.Name));
                                }
                            }

                            string strkeypath = rxKey.Match(currentLine).Groups["path"].Value;
                            // Only the deepest key of a removal header is flagged. For example,
                            // [-HKEY_CURRENT_USER\Control Panel\Accessibility] flags only
                            // Accessibility, so HKEY_CURRENT_USER and Control Panel still merge
                            // with ordinary keys of the same path.
                            if (strkeypath[0] == '-')
                            {
                                strkeypath = strkeypath.Remove(0, 1);
                                rootKey = this.GetKeyFromPath(strkeypath);
                                rootKey.IsRemove = true;
                            }
                            else
                            {
                                rootKey = this.GetKeyFromPath(strkeypath);
                            }
                        }
                        else if (RxValue.IsMatch(currentLine))
                        {
                            // The trailing backslash is dropped and the next trimmed line
                            // appended, repeating while the appended line is itself a hex-pair
                            // line ending in a backslash; a final line such as 00,00, or the end
                            // of the file, stops the loop.
                            if (rxNextLine2.IsMatch(currentLine))
                            {
                                string tempLineRead = null;
                                do
                                {
                                    currentLine = currentLine.TrimEnd('\\');
                                    var lineRead = reader.ReadLine();

                                    if (lineRead != null)
                                    {
                                        tempLineRead = lineRead.Trim();
                                        line++;
                                    }
                                    else
                                    {
                                        tempLineRead = null;
                                    }

                                    currentLine = currentLine + tempLineRead;
                                }
                                while (tempLineRead != null && rxNextLine.IsMatch(tempLineRead));
                            }

                            // Values that appear before any key header are dropped without an
                            // error.
                            if (rootKey != null)
                            {
                                rootKey.AddValue(new RegistryValueNode(currentLine, regEditVersion));
                            }
                        }
                        else
                        {
                            // Blank lines are skipped; any other unrecognised line, including one
                            // starting with ;, is logged with the file name and line number.
                            if (!string.IsNullOrEmpty(currentLine))
                            {
                                this.ErrorList.Add(string.Format("{0} - Error on line: {1}", fileName, line));
                            }
                        }
                    }
                    else if (rootKey != null)
                    {
                        // At the end of the file the last chain is merged here, since no further
                        // header will trigger it.
                        this.AddKey(rootKey.Root);
                    }
                }
                while (currentLine != null);

                // Entries are built only after the whole tree exists, so a key's values from all
                // of its headers are listed together.
                this.FillRegistryEnriesList();
            }
            catch (Exception ex)
            {
                throw new RegistryFileNotParsedException(string.Format("Registry file \"{0}\" could not be parsed.", path), ex);
            }
            finally
            {
                reader.Dispose();
            }
        }

        private void FillRegistryEnriesList()
        {
            foreach (var item in this.GetAllKeys())
            {
                // Key without subkeys or values.
                if (item.SubKeys.Count == 0 && item.Values.Count == 0)
                {
                    // An empty key gets one entry, whose ValueName is "-" or "+" according to
                    // IsRemove.
                    var emptyKey = new RegistryEntry(item.FullPath, item.IsRemove, NodeType.RegKey);
                    this.RegistryEntriesList.Add(emptyKey);
                }

                // A removal key is listed once and its values are skipped. The check matches any
                // earlier entry with the same path, exact case. So an empty removal key added just
                // above is not repeated, but an earlier entry from a same-path key that is not
                // removed sends this key on to its values instead.
                if (item.IsRemove && this.RegistryEntriesList.FirstOrDefault(x => x.Key == item.FullPath) == null)
                {
                    var removeKey = new RegistryEntry(item.FullPath, item.IsRemove, NodeType.RegKey);
                    this.RegistryEntriesList.Add(removeKey);
                    continue;
                }

                foreach (var value in item.Values)
                {
                    RegistryEntry registryEntry;
                    // A text of a single space becomes an empty Value; binary values appear as
                    // "<binary>".
                    if (value.Text.Equals(" "))
                    {
                        registryEntry = new RegistryEntry(
                        value.ParentKey.FullPath,
                        value.IsRemove,
                        NodeType.RegValue,
                        value.Name,
                        string.Empty);
                    }
                    else
                    {
                        registryEntry = new RegistryEntry(
                        value.ParentKey.FullPath,
                        value.IsRemove,
                        NodeType.RegValue,
                        value.Name,
                        value.Text);
                    }

                    this.RegistryEntriesList.Add(registryEntry);
                }
            }
        }

        /// <summary>
        /// Merges a finished chain by its root name, ignoring case, and the last matching root
        /// wins. With no match, the chain's root object itself is added; otherwise only its subkeys
        /// and values are carried over.
        /// </summary>
        private void AddKey(RegistryKeyNode rootKey)
        {
            RegistryKeyNode containingRootKey = null;

            foreach (RegistryKeyNode key in RootKeys)
            {
                if (key.Name.ToLower() == rootKey.Name.ToLower())
                {
                    containingRootKey = key;
                }
            }

            if (containingRootKey == null)
            {
                this.RootKeys.Add(rootKey);
            }
            else
            {
                foreach (RegistryKeyNode subKey in rootKey.SubKeys)
                {
                    containingRootKey.AddKey(subKey);
                }

                foreach (RegistryValueNode value in rootKey.Values)
                {
                    containingRootKey.AddValue(value);
                }
            }
        }

        private RegistryKeyNode GetKeyFromPath(string keypath)
        {
            RegistryKeyNode result = null;
            // Builds a new chain with one node per non-empty path segment and returns the deepest
            // node, e.g. HKEY_CURRENT_USER\Software\App returns App, whose Root is
            // HKEY_CURRENT_USER.
            foreach (var keyName in keypath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                result = result == null ? new RegistryKeyNode(keyName) : result.AddKey(new RegistryKeyNode(keyName));
            }

            return result;
        }

        private List<RegistryValueNode> GetValues(List<RegistryKeyNode> keys)
        {
            var values = new List<RegistryValueNode>();

            foreach (RegistryKeyNode key in keys)
            {
                values.AddRange(key.Values);
                values.AddRange(this.GetValues(key.SubKeys));
            }

            return values;
        }
    }
}
