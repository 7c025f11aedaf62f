using System;
using System.Windows;
using Docu_Generator.Common.Interfaces;
using Docu_Generator.View;
using Docu_Generator.ViewModel;
using TranslationByMarkupExtension;

namespace Docu_Generator.Common
{
    /// <summary>
    /// Saves the scenario of ScreenshotRepository as a Word or HTML document or a .dscn package.
    /// </summary>
    public class SaveScenarioManager
    {
        private static readonly SaveScenarioManager instance = new SaveScenarioManager();

        public static SaveScenarioManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Writes the screenshots into a document made from the template (none: a blank one).
        /// </summary>
        public static void WriteDocument(bool isHtml, string templatePath, string path)
        {
            using (IDocument document = isHtml ? new HtmlDocument(templatePath, path) : new WordDocument(templatePath) as IDocument)
            {
                document.InsertScreenshots(ScreenshotRepository.Instance.Items);
                document.Save(path);
            }
        }

        /// <summary>
        /// Asks for the output in FirstSaveOptionsView and for the file, and writes it; when the
        /// template fails, SaveOptionsView offers another of the same kind. False when the user
        /// cancelled.
        /// </summary>
        public bool Save(bool isConvert)
        {
            // The dialogs may be the only windows (convert mode): closing them must not end the program.
            var shutdownMode = Application.Current.ShutdownMode;
            Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            try
            {
                var optionsView = new FirstSaveOptionsView(null, isConvert);
                if (optionsView.ShowDialog() != true)
                {
                    return false;
                }

                var options = (FirstSaveOptionsViewModel)optionsView.DataContext;
                var fileDialog = DialogFactory.GetSaveDocument(options.IsHtmlChecked, options.IsDscnChecked);
                if (fileDialog.ShowDialog() != true)
                {
                    return false;
                }

                if (options.IsDscnChecked)
                {
                    DscnPackageManager.SaveDscnPackage(fileDialog.FileName);
                    return true;
                }

                var templatePath = options.TemplatePath;
                while (true)
                {
                    try
                    {
                        WriteDocument(options.IsHtmlChecked, templatePath, fileDialog.FileName);
                        Factory.Log.Info("Scenario saved to " + fileDialog.FileName);
                        return true;
                    }
                    catch (Exception e)
                    {
                        Factory.Log.ErrorException("Error during document saving", e);
                        MessageBox.Show(string.Format(TranslationManager.Instance["SaveScenarioManager.WriteError"], e.Message), "Docu Generator", MessageBoxButton.OK, MessageBoxImage.Error);
                    }

                    var retryView = new SaveOptionsView(options.IsHtmlChecked, templatePath);
                    if (retryView.ShowDialog() != true)
                    {
                        return false;
                    }

                    templatePath = ((SaveOptionsViewModel)retryView.DataContext).TemplatePath;
                }
            }
            finally
            {
                Application.Current.ShutdownMode = shutdownMode;
            }
        }
    }
}
