// Stand-in for the TAFactory.IconPack library, which NuGet does not serve: only the members the suite calls.
// Icons are read from a file's resources through user32 (Windows); Merge joins the images of several icons
// into one multi-image icon. The MSI editor (MSIEditor) loads it by reflection from IconDll\TAFactory.IconPack.dll.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace TAFactory.IconPack
{
    public static class IconHelper
    {
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern uint PrivateExtractIcons(string lpszFile, int nIconIndex, int cxIcon, int cyIcon,
            IntPtr[] phicon, uint[] piconid, uint nIcons, uint flags);

        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// The icon at iconIndex in the file's resources, in the size nearest to size (scaled to it).
        /// Null when the file has no such icon.
        /// </summary>
        public static Icon ExtractBestFitIcon(string fileName, int iconIndex, Size size)
        {
            var handles = new IntPtr[1];
            var ids = new uint[1];
            if (PrivateExtractIcons(fileName, iconIndex, size.Width, size.Height, handles, ids, 1, 0) != 1 || handles[0] == IntPtr.Zero)
                return null;
            try
            {
                return (Icon)Icon.FromHandle(handles[0]).Clone();
            }
            finally
            {
                DestroyIcon(handles[0]);
            }
        }

        /// <summary>
        /// Every icon in the file's resources, in their order, each in the size nearest to 32x32.
        /// </summary>
        public static List<Icon> ExtractAllIcons(string fileName)
        {
            var icons = new List<Icon>();
            uint count = PrivateExtractIcons(fileName, 0, 0, 0, null, null, 0, 0);
            for (int i = 0; i < count; i++)
            {
                var icon = ExtractBestFitIcon(fileName, i, new Size(32, 32));
                if (icon != null)
                    icons.Add(icon);
            }
            return icons;
        }

        /// <summary>
        /// One icon holding every image of the given icons, in their order; null items are skipped.
        /// </summary>
        public static Icon Merge(params Icon[] icons)
        {
            var entries = new List<byte[]>();
            var images = new List<byte[]>();
            foreach (var icon in icons)
            {
                if (icon == null)
                    continue;
                var stream = new MemoryStream();
                icon.Save(stream);
                var data = stream.ToArray();
                // ICONDIR: reserved, type, count; then one 16-byte entry per image (size at 8, offset at 12).
                int count = BitConverter.ToUInt16(data, 4);
                for (int i = 0; i < count; i++)
                {
                    var entry = new byte[16];
                    Array.Copy(data, 6 + 16 * i, entry, 0, 16);
                    var image = new byte[BitConverter.ToInt32(entry, 8)];
                    Array.Copy(data, BitConverter.ToInt32(entry, 12), image, 0, image.Length);
                    entries.Add(entry);
                    images.Add(image);
                }
            }

            var output = new MemoryStream();
            var writer = new BinaryWriter(output);
            writer.Write((short)0);
            writer.Write((short)1);
            writer.Write((short)entries.Count);
            int offset = 6 + 16 * entries.Count;
            for (int i = 0; i < entries.Count; i++)
            {
                writer.Write(entries[i], 0, 12);
                writer.Write(offset);
                offset += images[i].Length;
            }
            foreach (var image in images)
                writer.Write(image);
            writer.Flush();
            output.Position = 0;
            return new Icon(output);
        }
    }
}
