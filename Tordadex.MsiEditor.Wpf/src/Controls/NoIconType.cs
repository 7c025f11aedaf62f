namespace Tordadex.MsiEditor.Wpf.Controls
{
    /// <summary>
    /// types of icon to display in the No icon in a message window
    /// </summary>
    public enum NoIconType
    {
        /// <summary>
        /// Application is 0, so an unset NoIconType value is Application.
        /// </summary>
        Application,
        QuestionMark
    }
}
