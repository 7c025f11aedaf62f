namespace Tordadex.MsiEditor.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for TargetPathDataDisplay.xaml
    /// </summary>
    public partial class TargetPathDataDisplay : CellControl
    {
        public TargetPathDataDisplay()
        {
            // Builds the TextBlock from the XAML; until this runs, the TargetPath field is null.
            InitializeComponent();
        }
    }
}
