/*
 * Backs the save options dialog for either Word or HTML output, chosen once by the constructor's
 * isHtml flag. A template path that is typed, browsed or picked from the recent list always goes
 * through the TemplatePath setter. That setter checks that the file exists and then inspects it on
 * a background task. The inspection reports through IsAnalyzing, IsNoScr and IsWriteProtected,
 * whose setters keep at most one of them true and mark the path valid, and the controls stay
 * disabled until it finishes. SaveCommand writes the template choice and four output options to
 * GeneralConfiguration and asks the view to close.
 */
namespace Docu_Generator.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows.Input;
    using System.IO;
    using System.Threading.Tasks;

    using Common;
    using Common.Configuration;
    using Common.Interfaces;

    using TranslationByMarkupExtension;

    using Microsoft.Win32;

    using NLog;

    using Tools;

    [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1201:ConstantsMustAppearBeforeFields", Justification = "Reviewed. Suppression is OK here.")]
    [method: SuppressMessage("StyleCop.CSharp.LayoutRules", "SA1516:ElementsMustBeSeparatedByBlankLine", Justification = "Unity Override.")]
    public class SaveOptionsViewModel : ViewModelBase
    {
        private RelayCommand saveCommand;

        private RelayCommand browseTemplateCommand;

        private string selectedRecentTemplate;

        private string templatePath;

        private bool isTemplatePathEnabled;

        private bool isTemplateComboEnabled;

        private bool isBrowseEnabled;

        private bool isSaveEnabled;

        private bool isValidPath;

        private bool isAnalyzing;

        private bool isNoScr;

        private bool isWriteProtected;

        /// <summary>
        /// IsHtmlMode is set first because SetResources and RecentTemplates read it. The first
        /// recent template is preselected only when the last save in this format used a template
        /// and the list is not empty; selecting it sets TemplatePath and starts a check. A
        /// non-empty templatePath argument is applied last and replaces that path.
        /// </summary>
        public SaveOptionsViewModel(string templatePath, bool isHtml = false)
        {
            this.IsHtmlMode = isHtml;
            this.SetResources();
            this.IsValidPath = true;
            this.SetTempalteEnable(true);

            if (!(this.IsHtmlMode ? GeneralConfiguration.IsLastHtmlTemplateEmpty : GeneralConfiguration.IsLastWordTemplateEmpty))
            {
                if (this.RecentTemplates.Count > 0)
                {
                    this.SelectedRecentTemplate = this.RecentTemplates.First();
                }
            }

            this.IsShowMousePosition = GeneralConfiguration.IsShowMousePosition;
            this.IsShowStartedApplicationInfo = GeneralConfiguration.IsShowStartedApplicationInfo;
            this.IsShowContentOfEditFields = GeneralConfiguration.IsShowContentOfEditFields;
            this.IsSaveUserAction = GeneralConfiguration.IsSaveUserAction;

            if (!string.IsNullOrEmpty(templatePath))
            {
                this.TemplatePath = templatePath;
            }
        }

        /// <summary>
        /// Fetched from RecentTemplateManager on every read rather than cached, so the
        /// constructor's Count and First are two separate lookups.
        /// </summary>
        public List<string> RecentTemplates
        {
            get
            {
                return RecentTemplateManager.GetRecentFiles(this.IsHtmlMode);
            }
        }

        public bool IsValidPath
        {
            get
            {
                return this.isValidPath;
            }

            // Setting false also clears all three status flags. Setting true touches no flag,
            // which is why the flags' setters can set it without looping back.
            set
            {
                this.isValidPath = value;
                if (!value)
                {
                    this.IsAnalyzing = false;
                    this.IsWriteProtected = false;
                    this.IsNoScr = false;
                }

                this.RaisePropertyChanged("IsValidPath");
            }
        }

        public string TemplatePath
        {
            get
            {
                return this.templatePath;
            }

            // Leading and trailing double quotes are stripped, so a pasted path wrapped in quotes
            // becomes the bare path, and repeated quotes go too. A null value throws at
            // StartsWith.
            set
            {
                if (value.StartsWith("\""))
                {
                    value = value.TrimStart('"');
                }

                if (value.EndsWith("\""))
                {
                    value = value.TrimEnd('"');
                }

                this.templatePath = value;
                this.RaisePropertyChanged("TemplatePath");

                // An empty path means no template and counts as valid, so no check is started.
                if (string.IsNullOrEmpty(value))
                {
                    this.IsValidPath = true;
                    return;
                }

                // File.Exists answers false for missing or malformed paths, and the catch turns
                // any exception into invalid as well.
                try
                {
                    this.IsValidPath = File.Exists(value);
                }
                catch (Exception)
                {
                    this.IsValidPath = false;
                }

                if (this.IsValidPath)
                {
                    // Only an existing file is inspected, and on a thread-pool task so the setter
                    // returns at once.
                    Task.Factory.StartNew(this.CheckTemplate);
                }
            }
        }

        public bool IsTemplatePathEnabled
        {
            get
            {
                return this.isTemplatePathEnabled;
            }

            set
            {
                this.isTemplatePathEnabled = value;
                this.RaisePropertyChanged("IsTemplatePathEnabled");
            }
        }

        public bool IsTemplateComboEnabled
        {
            get
            {
                return this.isTemplateComboEnabled;
            }

            set
            {
                this.isTemplateComboEnabled = value;
                this.RaisePropertyChanged("IsTemplateComboEnabled");
            }
        }

        public bool IsBrowseEnabled
        {
            get
            {
                return this.isBrowseEnabled;
            }

            set
            {
                this.isBrowseEnabled = value;
                this.RaisePropertyChanged("IsBrowseEnabled");
            }
        }

        public bool IsSaveEnabled
        {
            get
            {
                return this.isSaveEnabled;
            }

            set
            {
                this.isSaveEnabled = value;
                this.RaisePropertyChanged("IsSaveEnabled");
            }
        }

        public string SelectedRecentTemplate
        {
            get
            {
                return this.selectedRecentTemplate;
            }

            set
            {
                this.selectedRecentTemplate = value;
                this.RaisePropertyChanged("SelectedRecentTemplate");

                // A null or empty selection leaves TemplatePath unchanged; BrowseCommandExecute
                // relies on this when it clears the selection after setting the browsed path.
                if (!string.IsNullOrEmpty(value))
                {
                    this.TemplatePath = value;
                }
            }
        }

        public bool IsHtmlMode { get; private set; }

        [SuppressMessage("StyleCop.CSharp.OrderingRules", "SA1202:ElementsMustBeOrderedByAccess", Justification = "Reviewd. Suppression is OK here.")]
        public string Title { get; private set; }

        /// <summary>
        /// The four output options are seeded from GeneralConfiguration in the constructor and
        /// written back only by SaveCommandExecute.
        /// </summary>
        public bool IsSaveUserAction { get; set; }

        public bool IsShowStartedApplicationInfo { get; set; }

        public bool IsShowMousePosition { get; set; }

        public bool IsShowContentOfEditFields { get; set; }

        public bool IsAnalyzing
        {
            get
            {
                return this.isAnalyzing;
            }

            // Setting this flag, IsNoScr or IsWriteProtected to true clears the other two and
            // marks the path valid. Setting one to false changes nothing else, so the finally
            // block of CheckTemplate leaves any result flag standing.
            set
            {
                this.isAnalyzing = value;
                if (value)
                {
                    this.IsNoScr = false;
                    this.IsWriteProtected = false;
                    this.IsValidPath = true;
                }

                this.RaisePropertyChanged("IsAnalyzing");
            }
        }

        public bool IsNoScr
        {
            get
            {
                return this.isNoScr;
            }

            set
            {
                this.isNoScr = value;
                if (value)
                {
                    this.IsAnalyzing = false;
                    this.IsWriteProtected = false;
                    this.IsValidPath = true;
                }

                this.RaisePropertyChanged("IsNoScr");
            }
        }

        public bool IsWriteProtected
        {
            get
            {
                return this.isWriteProtected;
            }

            set
            {
                this.isWriteProtected = value;
                if (value)
                {
                    this.IsAnalyzing = false;
                    this.IsNoScr = false;
                    this.IsValidPath = true;
                }

                this.RaisePropertyChanged("IsWriteProtected");
            }
        }

        public ICommand BrowseTemplateCommand
        {
            get
            {
                return this.browseTemplateCommand ?? (this.browseTemplateCommand = new RelayCommand(param => this.BrowseCommandExecute(), param => true));
            }
        }

        public ICommand SaveCommand
        {
            get
            {
                return this.saveCommand ?? (this.saveCommand = new RelayCommand(param => this.SaveCommandExecute(), param => true));
            }
        }

        /// <summary>
        /// One switch covers the combo, path box, browse button and save button, so none of them
        /// can change the path or save while CheckTemplate runs.
        /// </summary>
        private void SetTempalteEnable(bool isEnable)
        {
            this.IsTemplateComboEnabled = isEnable;
            this.IsTemplatePathEnabled = isEnable;
            this.IsBrowseEnabled = isEnable;
            this.IsSaveEnabled = isEnable;
        }

        /// <summary>
        /// Runs on a background task. A template with a table insert position or containing the
        /// configured ScrMark text returns early and leaves no status flag set. Otherwise IsNoScr
        /// is set, and replaced by IsWriteProtected when the document reports write protection. Any
        /// exception also ends as IsWriteProtected, and the finally block clears IsAnalyzing and
        /// re-enables the controls in every case.
        /// </summary>
        private void CheckTemplate()
        {
            this.SetTempalteEnable(false);
            try
            {
                try
                {
                    this.IsAnalyzing = true;
                    // Both document types are used through IDocument, and the using block disposes
                    // whichever one was opened, including on the early return.
                    using (IDocument doc = this.IsHtmlMode ? new HtmlDocument(this.TemplatePath, string.Empty) : new WordDocument(this.TemplatePath) as IDocument)
                    {
                        var position = default(TableInsertPosition);
                        if (doc.GetTable(ref position) || doc.ContainsText(GeneralConfiguration.ScrMark))
                        {
                            return;
                        }

                        this.IsNoScr = true;

                        if (doc.IsWriteProtected())
                        {
                            this.IsWriteProtected = true;
                        }
                        else
                        {
                            this.IsNoScr = true;
                        }
                    }
                }
                catch (Exception)
                {
                    this.IsWriteProtected = true;
                }
            }
            finally
            {
                this.IsAnalyzing = false;
                this.SetTempalteEnable(true);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Forced")]
        private void BrowseCommandExecute()
        {
            OpenFileDialog fd = this.IsHtmlMode ? DialogFactory.GetOpenHtmlTemplate() : DialogFactory.GetOpenWordTemplate();

            Nullable<bool> result = fd.ShowDialog();
            // The path and selection change only when the dialog returns true.
            if (result.Value)
            {
                // The path is set first and the selection cleared after it; a null selection does
                // not touch TemplatePath, so the browsed path stays.
                this.TemplatePath = fd.FileName;
                this.SelectedRecentTemplate = null;
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Forced")]
        private void SaveCommandExecute()
        {
            // A valid, non-empty path is added to this format's recent list and the
            // last-template-empty flag is cleared. Any other case sets the flag, so the next
            // dialog in this format opens without preselecting a recent template.
            if (this.IsValidPath && !string.IsNullOrEmpty(this.TemplatePath))
            {
                RecentTemplateManager.Add(this.TemplatePath, this.IsHtmlMode);
                this.SetLastTemplateEmpty(false);
            }
            else
            {
                this.SetLastTemplateEmpty(true);
            }

            // An invalid path is blanked, which the setter treats as no template, so TemplatePath
            // holds an empty string after an invalid entry.
            if (!this.IsValidPath)
            {
                this.TemplatePath = string.Empty;
            }

            GeneralConfiguration.IsShowMousePosition = this.IsShowMousePosition;
            GeneralConfiguration.IsShowStartedApplicationInfo = this.IsShowStartedApplicationInfo;
            GeneralConfiguration.IsShowContentOfEditFields = this.IsShowContentOfEditFields;
            GeneralConfiguration.IsSaveUserAction = this.IsSaveUserAction;
            // The configuration is persisted before the close request is raised.
            GeneralConfiguration.Save();

            this.RaiseRequestClose(this, null);
        }

        /// <summary>
        /// Notes for the format of this dialog whether the save used no template.
        /// </summary>
        private void SetLastTemplateEmpty(bool isEmpty)
        {
            // The constructor reads this flag next time to decide whether to preselect the first
            // recent template.
            if (this.IsHtmlMode)
            {
                GeneralConfiguration.IsLastHtmlTemplateEmpty = isEmpty;
            }
            else
            {
                GeneralConfiguration.IsLastWordTemplateEmpty = isEmpty;
            }
        }

        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "string", Justification = "Reviewed.")]
        private void SetResources()
        {
            // Title comes from a mode-specific translation key; the as cast yields null if the
            // translation is not a string.
            if (this.IsHtmlMode)
            {
                this.Title = TranslationManager.Instance.Translate("SaveOptionsView.TitleHtml") as string;
            }
            else
            {
                this.Title = TranslationManager.Instance.Translate("SaveOptionsView.TitleWord") as string;
            }
        }
    }
}
