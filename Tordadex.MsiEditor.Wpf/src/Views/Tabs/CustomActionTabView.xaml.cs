/*
 * User control for the custom actions tab, with no code-behind logic beyond loading its markup.
 */
using System.Windows;
using System.Windows.Controls;
using Tordadex.Common.Logging;
using Tordadex.MsiEditor.Wpf.ViewModels;

namespace Tordadex.MsiEditor.Wpf.Views.Tabs
{
    public partial class CustomActionTabView : UserControl
    {
        public CustomActionTabView()
        {
            this.InitializeComponent();
        }
    }
}
