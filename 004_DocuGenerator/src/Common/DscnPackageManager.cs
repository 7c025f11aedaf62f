using System;

namespace Docu_Generator.Common
{
    /// <summary>
    /// Reads and writes .dscn scenario packages.
    /// Seam: the package format comes with the next issue (17).
    /// </summary>
    public static class DscnPackageManager
    {
        /// <summary>
        /// Loads the screenshots of the package into ScreenshotRepository.
        /// </summary>
        public static void LoadDscnPackage(string path)
        {
            throw new NotImplementedException("The .dscn format comes with issue 17.");
        }
    }
}
