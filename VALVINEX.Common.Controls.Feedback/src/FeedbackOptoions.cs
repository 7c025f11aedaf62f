namespace VALVINEX.Common.Controls.Feedback
{
    /// <summary>
    /// What the dialog's submit button does with the collected data.
    /// </summary>
    public enum FeedbackOptoions
    {
        /// <summary>Save the zip to a folder the user chooses.</summary>
        Save,

        /// <summary>Send the zip to support as a Zendesk ticket.</summary>
        Send
    }
}
