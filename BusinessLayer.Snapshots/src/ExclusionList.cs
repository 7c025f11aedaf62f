using System.Collections.Generic;

namespace BusinessLayer.Snapshots
{
    /// <summary>
    /// Paths the user chose to leave out of a snapshot comparison.
    /// </summary>
    public class ExclusionList
    {
        public List<string> Files { get; private set; }

        public ExclusionList()
        {
            Files = new List<string>();
        }

        public void AddFile(string path)
        {
            Files.Add(path);
        }
    }
}
