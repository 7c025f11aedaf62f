/*
 * Pairs the folder tree root, not set here, with a parentless REGISTRY key root.
 */
namespace Tordadex.Sft.Process {
    public class SftEntities
    {
        public SftDirEntity FileSystem { get; set; }
        public SftKeyEntity Register { get; set; }
        
        public SftEntities()
        {
            Register = new SftKeyEntity { ShortName = "REGISTRY", Parent = null };
        }
    }
}
