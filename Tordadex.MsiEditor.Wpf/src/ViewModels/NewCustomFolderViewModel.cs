/*
 * Backs the dialog that asks for a new folder's name under a given parent. The window text is
 * derived from ParentFolderName, and the create command closes the window with DialogResult true
 * once a name is entered.
 */
using System.Windows;
using Tordadex.MsiEditor.Wpf.Commands;

namespace Tordadex.MsiEditor.Wpf.ViewModels
{
    public class NewCustomFolderViewModel : ViewModelBase
    {
        private string parentFolderName;
        private string currentFolderName;
        private Command createNewFolderCommand;

        public NewCustomFolderViewModel(string parentFilderName)
        {
            ParentFolderName = parentFilderName;
        }

        public string ParentFolderName
        {
            get { return parentFolderName; }
            set
            {
                parentFolderName = value;
                OnPropertyChanged("ParentFolderName");
                // WindowInfoText is computed from the parent name, so its change is announced here
                // too.
                OnPropertyChanged("WindowInfoText");
            }
        }

        public string WindowInfoText
        {
            // An empty parent shows "...", giving "Enter the name of a new folder in ...".
            get { return string.Format("Enter the name of a new folder in {0}", string.IsNullOrEmpty(ParentFolderName) ? "..." : ParentFolderName); }
        }

        public string CurrentFolderName
        {
            get { return currentFolderName; }
            set
            {
                currentFolderName = value;
                OnPropertyChanged("CurrentFolderName");
            }
        }

        public Command CreateNewFolderCommand
        {
            // Enabled only while CurrentFolderName is non-empty.
            get { return new Command(CreateNewFolder, Arrr => !string.IsNullOrEmpty(CurrentFolderName)); }
        }

        private void CreateNewFolder(object o)
        {
            var theWindow = o as Window;
            if (theWindow == null)
                return;
            // Setting DialogResult requires the window to have been opened with ShowDialog; WPF
            // throws otherwise.
            theWindow.DialogResult = true;
            theWindow.Close();
        }
    }
}
