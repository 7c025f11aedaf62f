using System.IO;

namespace Tordadex.Sft.Exe
{
    /// <summary>
    /// Subsystem values of a PE optional header.
    /// </summary>
    public enum IMAGE_SUBSYSTEM : ushort
    {
        UNKNOWN = 0,
        NATIVE = 1,
        WINDOWS_GUI = 2,
        WINDOWS_CUI = 3,
        WINDOWS_CE_GUI = 9,
        EFI_APPLICATION = 10,
        EFI_BOOT_SERVICE_DRIVER = 11,
        EFI_RUNTIME_DRIVER = 12,
        EFI_ROM = 13
    }

    /// <summary>
    /// The fields of a PE optional header that are read here.
    /// </summary>
    public class OptionalHeader
    {
        public ushort Magic;
        public ushort Subsystem;
    }

    /// <summary>
    /// The headers of a PE image: the optional header is PE32 (magic 0x10B) or PE32+ (0x20B, 64-bit).
    /// </summary>
    public class Headers
    {
        public bool Is32BitHeader { get; private set; }
        public OptionalHeader OptionalHeader32 { get; private set; }
        public OptionalHeader OptionalHeader64 { get; private set; }

        public Headers(string fileName)
        {
            using (var reader = new BinaryReader(File.OpenRead(fileName)))
            {
                // e_lfanew at 0x3C points at "PE\0\0"; the 20-byte file header follows it, then the
                // optional header, whose subsystem is at offset 68 in both forms.
                reader.BaseStream.Position = 0x3C;
                long optional = reader.ReadInt32() + 4 + 20;
                reader.BaseStream.Position = optional;
                var header = new OptionalHeader { Magic = reader.ReadUInt16() };
                reader.BaseStream.Position = optional + 68;
                header.Subsystem = reader.ReadUInt16();
                Is32BitHeader = header.Magic != 0x20B;
                if (Is32BitHeader)
                    OptionalHeader32 = header;
                else
                    OptionalHeader64 = header;
            }
        }
    }
}
