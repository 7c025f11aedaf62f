namespace Tordadex.MsiEditor.Wpf.Views.Wizard.ImportRegFile.ImportRegFileSteps {
  using System.Windows;
  using System.Windows.Controls;

  using Tordadex.MsiEditor.Wpf.ViewModels.Wizard.Core;

  /// <summary>
  /// Interaction logic for SelectRegKeysStepView.xaml
  /// </summary>
  [ViewModelDataTemplate(typeof(ViewModels.Wizard.ImportRegFile.SelectRegKeysStep))]
  public partial class SelectRegKeysStepView : UserControl {
    /// <summary>
    /// Initializes a new instance of the <see cref="SelectRegKeysStepView"/> class.
    /// </summary>
    public SelectRegKeysStepView() {
      this.InitializeComponent();
      // Activation waits for Loaded so the step model starts only once the view is shown and its
      // DataContext is set; Loaded can fire again when the view is re-added to the tree.
      this.Loaded += (s, e) => {
        // A DataContext that does not implement IActivateable is ignored, so the view still works
        // with plain models.
        var control = this.DataContext as IActivateable;
        if (control != null) {
          control.Activate();
        }
      };
    }

    /// <summary>
    /// Hands the list's selection to the step, whose Delete removes it.
    /// </summary>
    private void LvFilesSelectionChanged(object sender, SelectionChangedEventArgs e) {
      var step = this.DataContext as ViewModels.Wizard.ImportRegFile.SelectRegKeysStep;
      if (step != null) {
        step.SelectionChangedCommand.Execute(this.LvFiles.SelectedItems);
      }
    }
  }
}
