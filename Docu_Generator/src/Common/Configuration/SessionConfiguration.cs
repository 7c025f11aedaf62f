namespace Docu_Generator.Common.Configuration
{
    /// <summary>
    /// The options of this run, from the command line (CommandLineParser); nothing of it is saved.
    /// </summary>
    public class SessionConfiguration
    {
        private static readonly SessionConfiguration instance = new SessionConfiguration();

        public static SessionConfiguration Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Opens the recording window at once instead of the start screen.
        /// </summary>
        public bool RecordNewScenarion { get; set; }

        /// <summary>
        /// Records a screenshot on every click, with no key held.
        /// </summary>
        public bool NoneKey { get; set; }

        /// <summary>
        /// The .dscn scenario to convert to a document.
        /// </summary>
        public string FileToConvert { get; set; }

        /// <summary>
        /// The file whose appearance ends the recording (AutoCloseMonitor).
        /// </summary>
        public string AutoCloseFilePath { get; set; }

        /// <summary>
        /// Removes screenshots without asking.
        /// </summary>
        public bool IsDeleteScreenshotQuite { get; set; }
    }
}
