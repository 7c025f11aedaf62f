namespace Tordadex.MsiEditor.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for SourcePathDataDisplay.xaml
    /// </summary>
    public partial class SourcePathDataDisplay : CellControl
    {
        public SourcePathDataDisplay()
        {
            // Builds the TextBlock from the XAML; until this runs, the SourcePath field is null.
            InitializeComponent();
        }
    }
}
