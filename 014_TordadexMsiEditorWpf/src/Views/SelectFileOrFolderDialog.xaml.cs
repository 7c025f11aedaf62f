using Tordadex.MsiEditor.Wpf.ViewModels;
using System.Windows;
using Tordadex.MsiEditor.Wpf.ViewModels.Tree;
using Tordadex.Common.Localization;

namespace Tordadex.MsiEditor.Wpf.Views
{
    public partial class SelectFileOrFolderDialog : Window
    {
        public SelectFileOrFolderDialog()
        {
            // No DataContext is assigned here, so bindings use whatever the creator sets.
            InitializeComponent();
        }
    }
}
