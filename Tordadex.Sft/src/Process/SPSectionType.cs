/*
 * Section type codes stored as 16-bit values; the numbering skips 2 to 4 and 8.
 */
namespace Tordadex.Sft.Process
{
    public enum SPSectionType : ushort
    {
        MappingData = 0,
        VRD = 1,
        Fonts = 5,
        ListOfVFS = 6,
        NTObjects = 7,
        VRDMachine = 9,
        VRDUser = 10,
        UniqueIDCopy = 11,
    }
}
