namespace Docu_Generator.Common.Model
{
    /// <summary>
    /// One screenshot of a scenario: its image file and its note.
    /// </summary>
    public class ScreenshotItem
    {
        /// <summary>
        /// The absolute path of the image file.
        /// </summary>
        public string Source { get; set; }

        /// <summary>
        /// The note as RTF text; null or empty when there is none.
        /// </summary>
        public string Annotation { get; set; }

        public bool HasAnnotation
        {
            get { return !string.IsNullOrEmpty(this.Annotation); }
        }
    }
}
