using System.Windows;

using VALVINEX.Common.Controls.Feedback;

namespace VALVINEX.Common.Controls.Feedback
{
    public partial class FeedbackWindow
        : Window
    {
        public FeedbackWindow(BaseFeedbackViewModel context) 
        {
            InitializeComponent();
            DataContext = context;
            // Closing the window deletes the collected files and the zip.
            Closing += context.OnWindowClosing;
            // The view model asks to close after a ticket was sent.
            context.RequestClose += (sender, e) => Close();
        }
    }
}
