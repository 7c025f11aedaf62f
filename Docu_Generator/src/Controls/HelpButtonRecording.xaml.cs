using Docu_Generator.ViewModel;

namespace Docu_Generator.Controls
{
    /// <summary>
    /// The help menu of the recording window.
    /// </summary>
    public partial class HelpButtonRecording
    {
        public HelpButtonRecording()
        {
            this.InitializeComponent();
            this.DataContext = new HelpButtonViewModel();
        }
    }
}
