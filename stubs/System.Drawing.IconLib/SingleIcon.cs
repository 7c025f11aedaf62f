// Stand-in for the System.Drawing.IconLib library, which NuGet does not serve: only the members the suite calls.
// A SingleIcon is made from a bitmap and saved as an .ico file of 32-bit images with alpha.
using System.Collections.Generic;
using System.IO;

namespace System.Drawing.IconLib
{
    public enum IconOutputFormat
    {
        /// <summary>
        /// 48, 32 and 16 pixel images, 32 bits per pixel with alpha.
        /// </summary>
        WinXP
    }

    public class SingleIcon
    {
        private readonly List<Bitmap> images = new List<Bitmap>();

        public string Name { get; private set; }

        public SingleIcon(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Replaces the images with the bitmap scaled to each size of the format.
        /// </summary>
        public void CreateFrom(Bitmap bitmap, IconOutputFormat format)
        {
            images.Clear();
            foreach (int size in new[] { 48, 32, 16 })
                images.Add(new Bitmap(bitmap, size, size));
        }

        public void Save(string fileName)
        {
            var dibs = new List<byte[]>();
            foreach (var image in images)
                dibs.Add(ToDib(image));

            using (var writer = new BinaryWriter(File.Create(fileName)))
            {
                writer.Write((short)0);
                writer.Write((short)1);
                writer.Write((short)dibs.Count);
                int offset = 6 + 16 * dibs.Count;
                for (int i = 0; i < dibs.Count; i++)
                {
                    writer.Write((byte)images[i].Width);
                    writer.Write((byte)images[i].Height);
                    writer.Write((byte)0);
                    writer.Write((byte)0);
                    writer.Write((short)1);
                    writer.Write((short)32);
                    writer.Write(dibs[i].Length);
                    writer.Write(offset);
                    offset += dibs[i].Length;
                }
                foreach (var dib in dibs)
                    writer.Write(dib);
            }
        }

        /// <summary>
        /// An icon image: BITMAPINFOHEADER (height doubled), BGRA rows bottom-up, then the 1-bit
        /// mask (set where the pixel is fully transparent), rows padded to 4 bytes.
        /// </summary>
        private static byte[] ToDib(Bitmap image)
        {
            int size = image.Width, maskStride = (size + 31) / 32 * 4;
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(40);
            writer.Write(size);
            writer.Write(size * 2);
            writer.Write((short)1);
            writer.Write((short)32);
            writer.Write(0);
            writer.Write(size * size * 4 + maskStride * size);
            writer.Write(new byte[16]);
            var mask = new byte[maskStride * size];
            for (int y = size - 1; y >= 0; y--)
            {
                for (int x = 0; x < size; x++)
                {
                    var pixel = image.GetPixel(x, y);
                    writer.Write(new[] { pixel.B, pixel.G, pixel.R, pixel.A });
                    if (pixel.A == 0)
                        mask[(size - 1 - y) * maskStride + x / 8] |= (byte)(0x80 >> (x % 8));
                }
            }
            writer.Write(mask);
            writer.Flush();
            return stream.ToArray();
        }
    }
}
