using Microsoft.Win32;

namespace Docu_Generator.Common
{
    /// <summary>
    /// The file dialogs of saving: templates to open and documents to write.
    /// </summary>
    public static class DialogFactory
    {
        public static OpenFileDialog GetOpenWordTemplate()
        {
            return new OpenFileDialog { CheckFileExists = true, Filter = "Word templates (*.dotx;*.docx)|*.dotx;*.docx" };
        }

        public static OpenFileDialog GetOpenHtmlTemplate()
        {
            return new OpenFileDialog { CheckFileExists = true, Filter = "HTML templates (*.html;*.htm)|*.html;*.htm" };
        }

        /// <summary>
        /// Asks where the document or scenario goes, by the kind that was chosen.
        /// </summary>
        public static SaveFileDialog GetSaveDocument(bool isHtml, bool isDscn)
        {
            var filter = isDscn ? "Docu-Generator scenario (*.dscn)|*.dscn" : isHtml ? "HTML document (*.html)|*.html" : "Word document (*.docx)|*.docx";
            return new SaveFileDialog { AddExtension = true, OverwritePrompt = true, Filter = filter };
        }
    }
}
