using System.Drawing;

namespace Docu_Generator.Common.Model
{
    /// <summary>
    /// One screenshot of a scenario: its image file, its note and what the recorder saw at the
    /// click; the save options choose which of these details a document shows.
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

        /// <summary>
        /// The click point in the image; null for a screenshot taken by the hot key.
        /// </summary>
        public Point? MousePosition { get; set; }

        /// <summary>
        /// What the user did, e.g. a left click on a named button of a window.
        /// </summary>
        public string UserAction { get; set; }

        /// <summary>
        /// The program of the window that was clicked: product, version and file.
        /// </summary>
        public string ApplicationInfo { get; set; }

        /// <summary>
        /// The text of the edit field that had the input focus at the click.
        /// </summary>
        public string EditContent { get; set; }
    }
}
