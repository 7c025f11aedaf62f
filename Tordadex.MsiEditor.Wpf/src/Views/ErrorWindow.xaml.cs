using System.Windows;
using Tordadex.MsiEditor.Wpf.Helpers;

namespace Tordadex.MsiEditor.Wpf.Views
{
    /// <summary>
    /// A window that shows errors that hinder operation 
    /// (i.e. after tranform error no point to continue working with current MSI)
    /// </summary>
    public partial class ErrorWindow : Window 
    {
        public static readonly DependencyProperty IsShowLogPathProperty =
          DependencyProperty.Register("IsShowLogPath", typeof(bool), typeof(ErrorWindow));

        public bool IsShowLogPath
        {
            get { return (bool)this.GetValue(IsShowLogPathProperty); }
            set { this.SetValue(IsShowLogPathProperty, value); } 
        }
        

        public ErrorWindow()
        {
            InitializeComponent();
            // Deferred to SourceInitialized, the first point at which the window's native handle
            // exists.
            SourceInitialized += (x, y) => this.HideMinimizeAndMaximizeButtons();
            // The log path is shown by default; callers hide it by setting this to false after
            // construction.
            IsShowLogPath = true;
        }
    }
}
