/*
 * Drives the dialog shown before the first save or a conversion, where the user picks an output
 * format (Word, HTML or the separate "Dscn" option) and a template file. Choosing a format loads
 * that format's recent templates and restores the template last used for it. Setting TemplatePath
 * validates the file and, when it exists, starts CheckTemplate on a background task. CheckTemplate
 * locks the controls and reports a status through four flags: IsAnalyzing, IsNoScr,
 * IsWriteProtected and IsEmptyPath. Setting any one of them to true clears the other three.
 * SaveCommand writes the template choice and the user options to GeneralConfiguration and then
 * asks the view to close.
 */
namespace Docu_Generator.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Common;
    using Common.Configuration;
    using Common.Interfaces;
    using TranslationByMarkupExtension;
    using Microsoft.Win32;
    using Tools;
    using View;

    public class FirstSaveOptionsViewModel : ViewModelBase
    {
        #region Fields

        private RelayCommand saveCommand;

        private RelayCommand browseTemplateCommand;

        private RelayCommand openPurchaseCommand;

        private RelayCommand openAboutCommand;

        private string selectedRecentTemplate;

        private string templatePath;

        private bool isTemplatePathEnabled;

        private bool isTemplateComboEnabled;

        private bool isBrowseEnabled;

        private bool isSaveEnabled;

        private bool isValidPath;

        private bool isAnalyzing;

        private bool isNoScr;

        private bool isEmptyPath;

        private bool isWriteProtected;

        private bool isWordChecked;

        private bool isHtmlChecked;

        private bool isDscnChecked;

        private bool isSaveAsEnabled;

        private List<string> recentTemplates;

        /// <summary>
        /// Holds the template path captured when Word was last unchecked, so re-checking Word
        /// restores it instead of picking a recent entry.
        /// </summary>
        private string lastSelectedWordTemplate;

        private string lastSelectedHtmlTemplate;

        private bool isDscnCheckBoxVisible;

        #endregion

        #region Constructors

        /// <summary>
        /// Format selection comes first because the format setters may assign TemplatePath from the
        /// recent list. The caller's templatePath is applied last, so it overrides that choice, and
        /// only when it is non-empty.
        /// </summary>
        public FirstSaveOptionsViewModel(string templatePath, bool isConvert = false)
        {
            // With no Word installation detected, HTML is the only format selected by default.
            if (MsWordInspector.Instance.IsAvailable)
            {
                this.IsWordChecked = true;
            }
            else
            {
                this.IsHtmlChecked = true;
            }

            this.SetResources(isConvert);
            // Stays true if a recent template already validated; otherwise an unset path also
            // counts as valid, so the dialog does not open in an error state.
            this.IsValidPath = this.IsValidPath || string.IsNullOrEmpty(this.TemplatePath);
            this.SetTempalteEnable(true);

            // load user settnigs
            this.IsShowMousePosition = GeneralConfiguration.IsShowMousePosition;
            this.IsShowStartedApplicationInfo = GeneralConfiguration.IsShowStartedApplicationInfo;
            this.IsShowContentOfEditFields = GeneralConfiguration.IsShowContentOfEditFields;
            this.IsSaveUserAction = GeneralConfiguration.IsSaveUserAction;

            if (!string.IsNullOrEmpty(templatePath))
            {
                this.TemplatePath = templatePath;
            }
        }

        #endregion

        #region Public properties

        public List<string> RecentTemplates
        {
            get { return this.recentTemplates; }
            set
            {
                this.recentTemplates = value;
                this.RaisePropertyChanged("RecentTemplates");
            }
        }

        /// <summary>
        /// Setting false clears the analysis, write-protected and no-marker flags, so a missing
        /// file shows none of those statuses.
        /// </summary>
        public bool IsValidPath
        {
            get { return this.isValidPath; }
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

        /// <summary>
        /// The setter strips quotes, updates the view, then validates; all of this runs on every
        /// assignment, including ones made by the format setters.
        /// </summary>
        public string TemplatePath
        {
            get
            {
                return this.templatePath;
            }

            set
            {
                // TrimStart removes every leading quote, so a pasted "C:\t.docx" with quotes
                // becomes C:\t.docx and can pass File.Exists.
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

                // An empty path is treated as valid and marked as IsEmptyPath, which clears the
                // other status flags.
                if (string.IsNullOrEmpty(value))
                {
                    this.IsValidPath = true;
                    this.IsEmptyPath = true;
                    return;
                }

                // Any exception while checking the path is treated as an invalid path.
                try
                {
                    this.IsValidPath = System.IO.File.Exists(value);
                }
                catch (Exception)
                {
                    this.IsValidPath = false;
                }

                if (this.IsValidPath)
                {
                    // CheckTemplate runs on a thread-pool task, so the property changes it makes
                    // are raised off the UI thread.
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
            get { return this.isSaveEnabled; }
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
            }
        }

        public string Title { get; private set; }

        public bool IsSaveUserAction { get; set; }

        public bool IsShowStartedApplicationInfo { get; set; }

        public bool IsShowMousePosition { get; set; }

        public bool IsShowContentOfEditFields { get; set; }

        /// <summary>
        /// The true branch clears the other status flags and forces IsValidPath to true. The false
        /// branch changes nothing else, so clearing IsAnalyzing at the end of CheckTemplate keeps
        /// whichever result flag it set.
        /// </summary>
        public bool IsAnalyzing
        {
            get
            {
                return this.isAnalyzing;
            }

            set
            {
                this.isAnalyzing = value;
                // Each cascade only sets the other flags to false, and false never cascades back,
                // so the setters cannot recurse endlessly.
                if (value)
                {
                    this.IsNoScr = false;
                    this.IsWriteProtected = false;
                    this.IsEmptyPath = false;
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
                    this.IsEmptyPath = false;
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
                    this.IsEmptyPath = false;
                    this.IsValidPath = true;
                }

                this.RaisePropertyChanged("IsWriteProtected");
            }
        }

        public bool IsEmptyPath
        {
            get { return this.isEmptyPath; }
            set
            {
                this.isEmptyPath = value;
                if (value)
                {
                    this.IsAnalyzing = false;
                    this.IsNoScr = false;
                    this.IsWriteProtected = false;
                    this.IsValidPath = true;
                }

                this.RaisePropertyChanged("IsEmptyPath");
            }
        }

        public bool IsSaveAsEnabled
        {
            get
            {
                return this.isSaveAsEnabled;
            }
            set
            {
                this.isSaveAsEnabled = value;
                this.RaisePropertyChanged("IsSaveAsEnabled");
            }
        }

        /// <summary>
        /// Checking Word swaps in the Word recent list and template; unchecking Word remembers the
        /// current path for later.
        /// </summary>
        public bool IsWordChecked
        {
            get
            {
                return this.isWordChecked;
            }

            set
            {
                this.isWordChecked = value;
                if (value)
                {
                    // Unchecking HTML runs its else branch first, which saves the HTML path before
                    // TemplatePath is replaced by a Word template. While Dscn is checked, both
                    // formats may stay checked together.
                    if (!this.IsDscnChecked)
                    {
                        this.IsHtmlChecked = false;
                    }

                    // The false argument selects the Word list; IsHtmlChecked passes true for the
                    // HTML list.
                    this.RecentTemplates = RecentTemplateManager.GetRecentFiles(false);

                    // A remembered path wins. Otherwise the newest recent entry is used, unless
                    // the configuration records that the last Word template was left empty. With
                    // no recent entries, TemplatePath is left unchanged.
                    if (this.lastSelectedWordTemplate != null)
                    {
                        this.TemplatePath = this.lastSelectedWordTemplate;
                    }
                    else if (!GeneralConfiguration.IsLastWordTemplateEmpty && this.RecentTemplates.Count > 0)
                    {
                        this.SelectedRecentTemplate = this.RecentTemplates.First();
                        this.TemplatePath = this.RecentTemplates.First();
                    }
                }
                else
                {
                    // Captured here so IsWordChecked can restore this path when Word is checked
                    // again and SaveCommandExecute can tell whether it was empty.
                    this.lastSelectedWordTemplate = this.TemplatePath;
                }

                this.RaisePropertyChanged("IsWordChecked");
            }
        }

        public bool IsHtmlChecked
        {
            get
            {
                return this.isHtmlChecked;
            }

            set
            {
                this.isHtmlChecked = value;
                if (value)
                {
                    if (!this.IsDscnChecked)
                    {
                        this.IsWordChecked = false;
                    }
                    
                    // Mirrors IsWordChecked, using the HTML recent list, the remembered HTML path
                    // and IsLastHtmlTemplateEmpty.
                    this.RecentTemplates = RecentTemplateManager.GetRecentFiles(true);

                    if (this.lastSelectedHtmlTemplate != null)
                    {
                        this.TemplatePath = this.lastSelectedHtmlTemplate;
                    }
                    else if (this.lastSelectedHtmlTemplate == null && !GeneralConfiguration.IsLastHtmlTemplateEmpty && this.RecentTemplates.Count > 0)
                    {
                        this.SelectedRecentTemplate = this.RecentTemplates.First();
                        this.TemplatePath = this.RecentTemplates.First();
                    }
                }
                else
                {
                    this.lastSelectedHtmlTemplate = this.TemplatePath;
                }

                this.RaisePropertyChanged("IsHtmlChecked");
            }
        }

        /// <summary>
        /// Checking Dscn unchecks HTML if it is set, otherwise Word. Each of those setters then
        /// saves its current path. Unchecking Dscn re-checks neither format.
        /// </summary>
        public bool IsDscnChecked
        {
            get
            {
                return this.isDscnChecked;
            }

            set
            {
                this.isDscnChecked = value;
                if (value)
                {
                    if (this.IsHtmlChecked)
                    {
                        this.IsHtmlChecked = false;
                    }
                    else if (this.IsWordChecked)
                    {
                        this.IsWordChecked = false;
                    }
                }

                this.RaisePropertyChanged("IsDscnChecked");
            }
        }

        /// <summary>
        /// Bound to the visibility of the Dscn check box; SetResources hides it for conversions.
        /// </summary>
        public bool IsDscnCheckBoxVisible
        {
            get
            {
                return this.isDscnCheckBoxVisible;
            }

            set
            {
                this.isDscnCheckBoxVisible = value;
                this.RaisePropertyChanged("IsDscnCheckBoxVisible");
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each command is created lazily on first read and is always executable.
        /// </summary>
        [field: NonSerializedAttribute]
        public ICommand BrowseTemplateCommand
        {
            get
            {
                if (this.browseTemplateCommand == null)
                {
                    this.browseTemplateCommand = new RelayCommand(
                        param => this.BrowseCommandExecute(),
                        param => true);
                }

                return this.browseTemplateCommand;
            }
        }

        [field: NonSerializedAttribute]
        public ICommand SaveCommand
        {
            get
            {
                if (this.saveCommand == null)
                {
                    this.saveCommand = new RelayCommand(
                        param => this.SaveCommandExecute(),
                        param => true);
                }

                return this.saveCommand;
            }
        }

        [field: NonSerializedAttribute]
        public ICommand OpenPurchaseCommand
        {
            get
            {
                if (this.openPurchaseCommand == null)
                {
                    this.openPurchaseCommand = new RelayCommand(
                        param => this.OpenLink(GeneralConfiguration.PurchaseLink),
                        param => true);
                }

                return this.openPurchaseCommand;
            }
        }

        [field: NonSerializedAttribute]
        public ICommand OpenAboutCommand
        {
            get
            {
                if (this.openAboutCommand == null)
                {
                    this.openAboutCommand = new RelayCommand(
                        param => this.OpenAbout(),
                        param => true);
                }

                return this.openAboutCommand;
            }
        }

        #endregion

        private void OpenAbout()
        {
            var about = new AboutView();
            about.ShowDialog();
        }

        /// <summary>
        /// Passes the configured link to Process.Start, which opens it with the shell's default
        /// handler.
        /// </summary>
        private void OpenLink(string link)
        {
            System.Diagnostics.Process.Start(link);
        }

        /// <summary>
        /// Enables or disables all five template and save controls together; CheckTemplate turns
        /// them off while it analyses.
        /// </summary>
        private void SetTempalteEnable(bool isEnable)
        {
            this.IsTemplateComboEnabled = isEnable;
            this.IsTemplatePathEnabled = isEnable;
            this.IsBrowseEnabled = isEnable;
            this.IsSaveEnabled = isEnable;
            this.IsSaveAsEnabled = isEnable;
        }

#region Private helpers

        /// <summary>
        /// Checks the template.
        /// </summary>
        private void CheckTemplate()
        {
            // Controls stay disabled until the finally block, so the user cannot change the path
            // or save while the file is open.
            this.SetTempalteEnable(false);
            try
            {
                // Setting this also forces IsValidPath true and clears any earlier result flag.
                this.IsAnalyzing = true;
                IDocument document;

                // Any selection other than HTML is opened as a Word document.
                if (!this.IsHtmlChecked)
                {
                    document = new WordDocument(this.TemplatePath);
                }
                else
                {
                    document = new HtmlDocument(this.TemplatePath, string.Empty);
                }

                using (document)
                {
                    TableInsertPosition position = default(TableInsertPosition);
                    // A table found by GetTable or the configured screenshot marker in the text
                    // means the template is usable. The early return leaves every result flag
                    // cleared, and the finally block still runs.
                    if (document.GetTable(ref position) || document.ContainsText(GeneralConfiguration.ScrMark))
                    {
                        return;
                    }

                    // With no marker found, the template is reported as having no screenshot place
                    // unless the write-protection check overrides it.
                    this.IsNoScr = true;

                    if (document.IsWriteProtected())
                    {
                        // Setting this clears IsNoScr, so write protection is the status shown.
                        this.IsWriteProtected = true;
                        return;
                    }

                    this.IsNoScr = true;
                }
            }
            catch (Exception)
            {
                // A template that cannot be opened or inspected is reported the same way as a
                // write-protected one.
                this.IsWriteProtected = true;
            }
            finally
            {
                // Clearing IsAnalyzing does not cascade, so IsNoScr or IsWriteProtected survives
                // for the view.
                this.IsAnalyzing = false;
                this.SetTempalteEnable(true);
            }
        }

        private void BrowseCommandExecute()
        {
            // The dialog offered matches the current format, Word unless HTML is checked.
            var openFileDialog = this.IsHtmlChecked ? DialogFactory.GetOpenHtmlTemplate() : DialogFactory.GetOpenWordTemplate();

            // ShowDialog returns a nullable bool; a null result counts as a cancel.
            if (openFileDialog.ShowDialog().GetValueOrDefault())
            {
                this.TemplatePath = openFileDialog.FileName;
                // Clears the recent-template selection so the combo box does not show a different
                // file from the one just browsed.
                this.SelectedRecentTemplate = null;
            }
        }

        /// <summary>
        /// Persists the dialog state in order: template flags, recent list, path cleanup, then the
        /// user options, before closing.
        /// </summary>
        private void SaveCommandExecute()
        {
            // These flags come from the paths captured when each format was last unchecked.
            // IsWordChecked and IsHtmlChecked read them next time to decide whether to preselect
            // the newest recent template.
            GeneralConfiguration.IsLastWordTemplateEmpty = string.IsNullOrEmpty(this.lastSelectedWordTemplate);
            GeneralConfiguration.IsLastHtmlTemplateEmpty = string.IsNullOrEmpty(this.lastSelectedHtmlTemplate);

            // Only a real, validated template is added to the recent list, and never while Dscn is
            // selected.
            if (!this.IsDscnChecked && this.IsValidPath && !string.IsNullOrEmpty(this.TemplatePath))
            {

                RecentTemplateManager.Add(this.TemplatePath, this.IsHtmlChecked);
                if (this.IsHtmlChecked)
                {
                    // The template just used is non-empty, so next time this format preselects
                    // from its recent list.
                    GeneralConfiguration.IsLastHtmlTemplateEmpty = false;
                }
                else if (this.IsWordChecked)
                {
                    GeneralConfiguration.IsLastWordTemplateEmpty = false;
                }
            }

            if (!this.IsValidPath)
            {
                // An invalid path is replaced by an empty one; the setter then marks it valid and
                // empty, so no bad path is carried on.
                this.TemplatePath = string.Empty;
            }

            // save user settnigs
            GeneralConfiguration.IsShowMousePosition = this.IsShowMousePosition;
            GeneralConfiguration.IsShowStartedApplicationInfo = this.IsShowStartedApplicationInfo;
            GeneralConfiguration.IsShowContentOfEditFields = this.IsShowContentOfEditFields;
            GeneralConfiguration.IsSaveUserAction = this.IsSaveUserAction;
            // Writes the configuration values assigned above, including the template flags.
            GeneralConfiguration.Save();

            // Raised only after the configuration is saved, so whatever closes the view can read
            // the updated settings.
            this.RaiseRequestClose(this, null);
        }

        /// <summary>
        /// Chooses the dialog title from the translation keys and shows the Dscn option only for a
        /// save, not a conversion.
        /// </summary>
        private void SetResources(bool isConvert = false)
        {
            if (isConvert)
            {
                this.Title = TranslationManager.Instance["FirstSaveOptionsView.TitleConver"];
                this.IsDscnCheckBoxVisible = false;
            }
            else
            {
                this.Title = TranslationManager.Instance["FirstSaveOptionsView.TitleSave"];
                this.IsDscnCheckBoxVisible = true;
            }
        }
#endregion
    }
}
