using System.Windows;
using System.Windows.Controls;
using Tordadex.MsiEditor.Controls;
using Tordadex.MsiEditor.Core;
using Tordadex.MsiEditor.Core.Storage;
using Tordadex.MsiEditor.Core.ViewModels;
using Tordadex.MsiEditor.Interfaces;
using Tordadex.Common.Logging;
using Tordadex.MsiEditor.Wpf.ViewModels;

namespace Tordadex.MsiEditor.Wpf.Views.Tabs
{
    public partial class CustomActionTabView : UserControl
    {
        public CustomActionTabView()
        {
            // Sets no DataContext, so bindings resolve against the one inherited from the
            // containing tab.
            this.InitializeComponent();
        }
    }
}
