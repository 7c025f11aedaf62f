using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Tordadex.Sft.Utils;

namespace AppvGenWpf.AdditionalForms
{
    /// <summary>
    /// The special folders a package maps (SpecialFolders.Folders: CSIDL_*, SFT_* tokens and
    /// their paths on this machine), to pick the ones to add to the virtual file system.
    /// </summary>
    public partial class SpecialFoldersList : Window
    {
        public SpecialFoldersList()
        {
            InitializeComponent();
            foldersListView.ItemsSource = SpecialFolders.Folders.OrderBy(f => f.Key).ToList();
        }

        /// <summary>
        /// The picked folders: token (without %) and path.
        /// </summary>
        public List<KeyValuePair<string, string>> SelectedFolders
        {
            get { return foldersListView.SelectedItems.Cast<KeyValuePair<string, string>>().ToList(); }
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
