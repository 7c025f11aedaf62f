using System.Collections.Generic;

namespace Tordadex.Sft.Utils
{
    /// <summary>
    /// Orders paths as Windows names them: ordinal, ignoring case, so a folder comes before what
    /// it holds.
    /// </summary>
    public class StringComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            return string.Compare(x, y, System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
