/*
 * Creates and configures the application's WinForms file and folder dialogs in one place and keeps
 * each in a public field, so callers can show it and read the chosen path. Each dialog gets its
 * filter, title or description, and directory behavior in the constructor. Several fields have
 * similar roles but different settings. folderBrowseVFSDialog gets no settings at all, and
 * openFileDialog1 gets only one.
 */
using System.Windows.Forms;

namespace WinForms
{
    public class DialogsContainer
    {
        public OpenFileDialog openFileDialog;
        public OpenFileDialog openFileDialog1;
        public OpenFileDialog openVirtualRegistryImportFileDialog;
        public OpenFileDialog openRuleFileDialog;
        public OpenFileDialog openTemlateFileDialog;
        public OpenFileDialog openFileDialogAddFiles;
        public OpenFileDialog dscOpenDialog;
        public FolderBrowserDialog folderBrowserExtractPath;
        public FolderBrowserDialog folderBrowserAssetDir;
        public FolderBrowserDialog folderBrowserSftMnt;
        public FolderBrowserDialog folderBrowseVFSDialog;

        public FolderBrowserDialog outputFolderDlg;
        public FolderBrowserDialog assetDirDlg;
        public SaveFileDialog saveSftFileDlg;
        public SaveFileDialog saveRegistryKeyFileDialog;
        public DialogsContainer()
        {
            openFileDialog = new OpenFileDialog();
            // Filters are "label|pattern" pairs. FilterIndex is 1-based, so 1 selects the first
            // pair, all supported types.
            openFileDialog.Filter = "All supported files(*.sft;*.osd;*.xml;*.mgp)|*.sft;*.osd;*.xml;*.mgp|MSI Generator project(*.mgp;*.xml)|*.mgp;*.xml|SFT file(*.sft)|*.sft|OSD file(*.osd)|*.osd";
            // RestoreDirectory puts the process's current directory back after the dialog closes,
            // so browsing does not change how relative paths resolve.
            openFileDialog.RestoreDirectory = true;
            openFileDialog.FilterIndex = 1;

            folderBrowserExtractPath = new FolderBrowserDialog();
            folderBrowserExtractPath.Description = "Select destination folder";

            saveSftFileDlg = new SaveFileDialog();
            saveSftFileDlg.Filter = "SFT files(*.sft)|*.sft|All files(*.*)|*.*";
            saveSftFileDlg.FilterIndex = 1;

            // With AddExtension set, a name typed without an extension gets one added.
            saveSftFileDlg.AddExtension = true;
            saveSftFileDlg.RestoreDirectory = true;

            folderBrowserAssetDir = new FolderBrowserDialog();
            folderBrowserAssetDir.Description = "Select AssetDir";

            outputFolderDlg = new FolderBrowserDialog();
            outputFolderDlg.Description = "Select output folder";

            // Configured only to restore the directory. Its filter and title are left at their
            // defaults.
            openFileDialog1 = new OpenFileDialog();
            openFileDialog1.RestoreDirectory = true;

            openVirtualRegistryImportFileDialog = new OpenFileDialog();
            openVirtualRegistryImportFileDialog.Filter = "Registry file(*.reg)|*.reg";
            openVirtualRegistryImportFileDialog.FilterIndex = 1;
            openVirtualRegistryImportFileDialog.RestoreDirectory = true;
            saveRegistryKeyFileDialog = new SaveFileDialog();
            saveRegistryKeyFileDialog.Filter = "Registry file(*.reg)|*.reg";
            saveRegistryKeyFileDialog.FilterIndex = 1;
            saveRegistryKeyFileDialog.RestoreDirectory = true;
            saveRegistryKeyFileDialog.AddExtension = true;

            openRuleFileDialog = new OpenFileDialog();
            openRuleFileDialog.Filter = "Ruleset file(*.xml)|*.xml";
            openRuleFileDialog.FilterIndex = 1;
            // The dialog refuses a file name that does not exist.
            openRuleFileDialog.CheckFileExists = true;
            openRuleFileDialog.RestoreDirectory = true;
            openRuleFileDialog.Title = "Select ruleset file";

            openTemlateFileDialog = new OpenFileDialog();
            openTemlateFileDialog.Filter = "Template msi file(*.msi)|*.msi";
            openTemlateFileDialog.FilterIndex = 1;
            openTemlateFileDialog.RestoreDirectory = true;
            // ShowReadOnly adds the read-only check box to the dialog.
            openTemlateFileDialog.ShowReadOnly = true;

            openFileDialogAddFiles = new OpenFileDialog();
            // Multiselect lets callers read several chosen files from FileNames.
            openFileDialogAddFiles.Multiselect = true;
            openFileDialogAddFiles.RestoreDirectory = true;

            this.dscOpenDialog = new OpenFileDialog();
            this.dscOpenDialog.Filter = "OSD files(*.osd)|*.osd";
            this.dscOpenDialog.RestoreDirectory = true;
            // Lets a filter pattern match an extension that contains more than one dot.
            this.dscOpenDialog.SupportMultiDottedExtensions = true;
            this.dscOpenDialog.ShowReadOnly = true;

            folderBrowserSftMnt = new FolderBrowserDialog();
            folderBrowserSftMnt.Description = "Select SFT_MNT drive";

            // Created with default settings and no description.
            folderBrowseVFSDialog = new FolderBrowserDialog();

            this.assetDirDlg = new FolderBrowserDialog();
            // Unlike folderBrowserAssetDir, this AssetDir browser hides the new-folder button, so
            // only an existing folder can be chosen.
            this.assetDirDlg.ShowNewFolderButton = false;
            this.assetDirDlg.Description = "Select AssetDir";
        }
    }
}
