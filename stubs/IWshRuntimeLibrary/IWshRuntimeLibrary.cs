// Stand-in for IWshRuntimeLibrary, the Windows Script Host's COM shortcut objects, which cannot be had here.
// It holds only the members that the suite calls and reads and writes real .lnk files (the Shell Link binary format).
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public interface IWshShortcut
    {
        string FullName { get; }
        string Arguments { get; set; }
        /// <summary>
        /// Read-only in this stub. On the real IWshShortcut, Description, Hotkey and WindowStyle
        /// can also be set.
        /// </summary>
        string Description { get; }
        string Hotkey { get; }
        string IconLocation { get; set; }
        string TargetPath { get; set; }
        int WindowStyle { get; }
        string WorkingDirectory { get; set; }
        void Save();
    }

    public class WshShellClass
    {
        /// <summary>
        /// Opens the shortcut file at the path when it exists, else gives an empty shortcut that Save writes there.
        /// </summary>
        public object CreateShortcut(string PathLink)
        {
            // Any path is accepted here. The real WshShell refuses a shortcut path that does not
            // end in .lnk or .url.
            var shortcut = new WshShortcut(Path.GetFullPath(PathLink));
            if (File.Exists(shortcut.FullName))
            {
                shortcut.Load();
            }

            return shortcut;
        }
    }

    internal class WshShortcut : IWshShortcut
    {
        private const uint HasLinkTargetIDList = 0x1, HasLinkInfo = 0x2, HasName = 0x4, HasRelativePath = 0x8, HasWorkingDir = 0x10,
            HasArguments = 0x20, HasIconLocation = 0x40, IsUnicode = 0x80;
        private const uint EnvironmentVariableDataBlock = 0xA0000001;
        private static readonly Guid LinkClsid = new Guid("00021401-0000-0000-C000-000000000046");

        private string iconFile = string.Empty;
        private int iconIndex;
        private ushort hotkey;

        public WshShortcut(string fullName)
        {
            FullName = fullName;
            Arguments = Description = TargetPath = WorkingDirectory = string.Empty;
            WindowStyle = 1;
        }

        public string FullName { get; }
        public string Arguments { get; set; }
        public string Description { get; private set; }
        public string TargetPath { get; set; }
        public int WindowStyle { get; private set; }
        public string WorkingDirectory { get; set; }

        /// <summary>
        /// "file,index"; a value without a numeric index after its last comma is a file with index 0.
        /// </summary>
        public string IconLocation
        {
            get { return iconFile + "," + iconIndex; }
            set
            {
                int comma = value.LastIndexOf(',');
                int index;
                if (comma >= 0 && int.TryParse(value.Substring(comma + 1).Trim(), out index))
                {
                    iconFile = value.Substring(0, comma).Trim();
                    iconIndex = index;
                }
                else
                {
                    iconFile = value.Trim();
                    iconIndex = 0;
                }
            }
        }

        /// <summary>
        /// The hot key as text, e.g. "Ctrl+Alt+K"; empty when the shortcut has none.
        /// </summary>
        public string Hotkey
        {
            get
            {
                if (hotkey == 0)
                {
                    return string.Empty;
                }

                int modifiers = hotkey >> 8, key = hotkey & 0xFF;
                var text = new StringBuilder();
                if ((modifiers & 2) != 0) text.Append("Ctrl+");
                if ((modifiers & 4) != 0) text.Append("Alt+");
                if ((modifiers & 1) != 0) text.Append("Shift+");
                if ((modifiers & 8) != 0) text.Append("Ext+");
                if ((key >= '0' && key <= '9') || (key >= 'A' && key <= 'Z')) text.Append((char)key);
                else if (key >= 0x70 && key <= 0x87) text.Append("F" + (key - 0x6F));
                else text.Append(key);
                return text.ToString();
            }
        }

        internal void Load()
        {
            using (var reader = new BinaryReader(File.OpenRead(FullName)))
            {
                if (reader.ReadUInt32() != 0x4C || new Guid(reader.ReadBytes(16)) != LinkClsid)
                {
                    throw new InvalidDataException("Not a shell link file: " + FullName);
                }

                uint flags = reader.ReadUInt32();
                reader.ReadBytes(4 + 24 + 4); // file attributes, three times, file size
                iconIndex = reader.ReadInt32();
                WindowStyle = reader.ReadInt32();
                hotkey = reader.ReadUInt16();
                reader.ReadBytes(10);

                if ((flags & HasLinkTargetIDList) != 0)
                {
                    reader.ReadBytes(reader.ReadUInt16());
                }

                if ((flags & HasLinkInfo) != 0)
                {
                    int size = reader.ReadInt32();
                    reader.BaseStream.Position -= 4;
                    TargetPath = ReadLinkInfoPath(reader.ReadBytes(size));
                }

                bool unicode = (flags & IsUnicode) != 0;
                if ((flags & HasName) != 0) Description = ReadStringData(reader, unicode);
                if ((flags & HasRelativePath) != 0) ReadStringData(reader, unicode);
                if ((flags & HasWorkingDir) != 0) WorkingDirectory = ReadStringData(reader, unicode);
                if ((flags & HasArguments) != 0) Arguments = ReadStringData(reader, unicode);
                if ((flags & HasIconLocation) != 0) iconFile = ReadStringData(reader, unicode);

                // Extra data blocks up to the terminal block; a target with environment variables stands in its own block.
                while (reader.BaseStream.Position + 4 <= reader.BaseStream.Length)
                {
                    int blockSize = reader.ReadInt32();
                    if (blockSize < 8)
                    {
                        break;
                    }

                    byte[] block = reader.ReadBytes(blockSize - 4);
                    if (BitConverter.ToUInt32(block, 0) == EnvironmentVariableDataBlock && block.Length >= 4 + 260 + 520)
                    {
                        string target = ReadCString(block, 4 + 260, true);
                        TargetPath = Environment.ExpandEnvironmentVariables(target.Length > 0 ? target : ReadCString(block, 4, false));
                    }
                }
            }
        }

        public void Save()
        {
            uint flags = IsUnicode;
            if (TargetPath.Length > 0) flags |= HasLinkInfo;
            if (Description.Length > 0) flags |= HasName;
            if (WorkingDirectory.Length > 0) flags |= HasWorkingDir;
            if (Arguments.Length > 0) flags |= HasArguments;
            if (iconFile.Length > 0) flags |= HasIconLocation;

            using (var writer = new BinaryWriter(File.Create(FullName)))
            {
                writer.Write(0x4C);
                writer.Write(LinkClsid.ToByteArray());
                writer.Write(flags);
                writer.Write(new byte[4 + 24 + 4]);
                writer.Write(iconIndex);
                writer.Write(WindowStyle);
                writer.Write(hotkey);
                writer.Write(new byte[10]);

                if (TargetPath.Length > 0)
                {
                    WriteLinkInfo(writer, TargetPath);
                }

                foreach (string text in new[] { Description, WorkingDirectory, Arguments, iconFile })
                {
                    if (text.Length > 0)
                    {
                        writer.Write((ushort)text.Length);
                        writer.Write(Encoding.Unicode.GetBytes(text));
                    }
                }

                writer.Write(0); // terminal block
            }
        }

        /// <summary>
        /// The local path of a LinkInfo structure: base path and suffix, Unicode where stored.
        /// </summary>
        private static string ReadLinkInfoPath(byte[] info)
        {
            if ((BitConverter.ToUInt32(info, 8) & 1) == 0)
            {
                return string.Empty;
            }

            if (BitConverter.ToInt32(info, 4) >= 0x24 && BitConverter.ToInt32(info, 0x1C) > 0)
            {
                return ReadCString(info, BitConverter.ToInt32(info, 0x1C), true) + ReadCString(info, BitConverter.ToInt32(info, 0x20), true);
            }

            return ReadCString(info, BitConverter.ToInt32(info, 0x10), false) + ReadCString(info, BitConverter.ToInt32(info, 0x18), false);
        }

        private static void WriteLinkInfo(BinaryWriter writer, string path)
        {
            byte[] volumeId = { 0x11, 0, 0, 0, 3, 0, 0, 0, 0, 0, 0, 0, 0x10, 0, 0, 0, 0 }; // fixed drive, no serial, empty label
            byte[] ansiPath = Encoding.Default.GetBytes(path + "\0");
            byte[] unicodePath = Encoding.Unicode.GetBytes(path + "\0");
            int localBasePath = 0x24 + volumeId.Length, suffix = localBasePath + ansiPath.Length;
            int unicodeBasePath = suffix + 1, unicodeSuffix = unicodeBasePath + unicodePath.Length;
            int size = unicodeSuffix + 2;
            foreach (int value in new[] { size, 0x24, 1, 0x24, localBasePath, 0, suffix, unicodeBasePath, unicodeSuffix })
            {
                writer.Write(value);
            }

            writer.Write(volumeId);
            writer.Write(ansiPath);
            writer.Write((byte)0);
            writer.Write(unicodePath);
            writer.Write((ushort)0);
        }

        private static string ReadStringData(BinaryReader reader, bool unicode)
        {
            int count = reader.ReadUInt16();
            return unicode ? Encoding.Unicode.GetString(reader.ReadBytes(count * 2)) : Encoding.Default.GetString(reader.ReadBytes(count));
        }

        private static string ReadCString(byte[] data, int offset, bool unicode)
        {
            int end = offset;
            if (unicode)
            {
                while (end + 1 < data.Length && (data[end] != 0 || data[end + 1] != 0)) end += 2;
                return Encoding.Unicode.GetString(data, offset, end - offset);
            }

            while (end < data.Length && data[end] != 0) end++;
            return Encoding.Default.GetString(data, offset, end - offset);
        }
    }
}
