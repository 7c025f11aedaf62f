/*
 * Progress window that a caller drives through write-only setters for the message text, bar value
 * and maximum, and that raises Cancel when its cancel button is pressed. The single-argument
 * constructor always shows the cancel button; the other takes its visibility.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tordadex.MsiEditor.Wpf.Views
{
    /// <summary>
    /// Interaction logic for ProgressBarWindowTablesTab.xaml
    /// </summary>
    public partial class ProgressBarWindowFileTab : Window
    {
        public static readonly DependencyProperty IsVisibleCancelButtonProperty =
         DependencyProperty.Register("IsVisibleCancelButton", typeof(bool), typeof(ProgressBarWindowFileTab));
        
        public System.Windows.Visibility IsVisibleCancelButton { get; set; }
        public ProgressBarWindowFileTab(string startMessage)
        {
            InitializeComponent();
            btnCancel.Visibility = System.Windows.Visibility.Visible;
            ProgressText = startMessage;
        }
        
        public ProgressBarWindowFileTab(string startMessage,Visibility VisibleCancel)
        {
            InitializeComponent();
            btnCancel.Visibility = VisibleCancel;
            ProgressText = startMessage;            
        }        
        public string ProgressText { set { lblProgress.Content = value; } }
        public int ProgressValue { set { progress.Value = value; } }
        public int ProgressMax { set { progress.Maximum = value; } }
        
        /// <summary>
        /// Starts with an empty handler so Cancel can be raised with no subscribers and without a
        /// null check.
        /// </summary>
        public event System.EventHandler Cancel = (param0, param1) => { };

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Passes the button and its click data on as sender and event arguments.
            Cancel(sender, e);           
        }
    }
}
