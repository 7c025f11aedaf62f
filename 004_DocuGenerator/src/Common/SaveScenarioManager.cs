using System;

namespace Docu_Generator.Common
{
    /// <summary>
    /// Saves the recorded scenario as a document or a .dscn package.
    /// Seam: the saving comes with the next issue (17).
    /// </summary>
    public class SaveScenarioManager
    {
        private static readonly SaveScenarioManager instance = new SaveScenarioManager();

        public static SaveScenarioManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Asks for the output and writes it; false when the user cancelled.
        /// </summary>
        public bool Save(bool isConvert)
        {
            throw new NotImplementedException("Saving comes with issue 17.");
        }
    }
}
