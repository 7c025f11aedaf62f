namespace Tordadex.MsiEditor.Wpf.ViewModels
{
  using System.Threading.Tasks;
  using System.Windows;
  using System.Windows.Threading;

  using Tordadex.MsiEditor.FileOperations;
  using Tordadex.MsiEditor.UndoRedo;
  using Tordadex.MsiEditor.Wpf.Views;

  using TranslationByMarkupExtension;

  /// <summary>
  /// The progress bar operation class.
  /// </summary>
  public class ProgressBarOperationWrapper
  {
    /// <summary>
    /// The progress bar.
    /// </summary>
    private ProgressBarWindowFileTab progressBar;

    /// <summary>
    /// The dispatcher of progress bar.
    /// </summary>
    private Dispatcher pgDispatcher;

    /// <summary>
    /// The updating through dispatcher method.
    /// </summary>
    /// <param name="message">
    /// The message that will be showing in progress bar window
    /// </param>
    private delegate void updateText(string message);

    /// <summary>
    /// The update.
    /// </summary>
    private ProgressBarOperationWrapper.updateText update;

    /// <summary>
    /// Initializes a new instance of the <see cref="ProgressBarOperationWrapper" /> class.
    /// </summary>
    public ProgressBarOperationWrapper()
    {
      this.progressBar = 
        new ProgressBarWindowFileTab(
        ResxTranslationProvider.TranslateFromResource("Preparing_add_files_to_Msi"), 
        Visibility.Collapsed);
      this.pgDispatcher = this.progressBar.Dispatcher;
      this.update = this.UpdateTextInformation;
    }

    /// <summary>
    /// Does files adding operation.
    /// </summary>
    /// <param name="currentMsi">
    /// The current msi model
    /// </param>
    /// <param name="info">
    /// The info of the folders to be processed
    /// </param>
    public void DoAddfilesOperation(Msi currentMsi, InfoContainer info)
    {
      // Captured on the calling thread, so this method must be called from the UI thread. The
      // continuation below then runs there.
      var uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();

      Task.Factory.StartNew(
        () =>
          {
            var operations = new BuildOperations(currentMsi, info);
            // If there is nothing to add, nothing is recorded in history. The continuation still
            // runs and closes the window.
            if (operations.AddTablesOperations.Count > 0 || operations.EditCellOperations.Count > 0 || operations.NewRows.Count > 0)
            {
                var undoRedo = new AddFilesOperation(operations.EditCellOperations, operations.AddTablesOperations, operations.NewRows, currentMsi);
              undoRedo.UpdateInformation += this.CurrentOperationOnUpdateInformation;
              // False because the operation is already running on a worker task.
              undoRedo.RunFromSeparateThread = false;

              currentMsi.UndoRedoHistory.Do(undoRedo);

              undoRedo.Do();
              undoRedo.View();
            }
          }).ContinueWith(
          t =>
            {
              foreach (var table in currentMsi.Tables)
              {
                table.ReloadFilters();
              }
              // Kept so the same table can be reselected after the table list is refreshed.
              var oldTable = currentMsi.SelectedTable;
              currentMsi.OnRefreshTableList();
              currentMsi.NeedToSelectTable = false;
              currentMsi.FireSelectTable(oldTable);
              this.progressBar.Close();
              if (t.IsFaulted && t.Exception != null)
              {
                MessageBox.Show(t.Exception.GetBaseException().Message);
              }
            }, 
          uiScheduler); 

      // Shown non-modally after the work is scheduled, so this method returns while the files are
      // still being added.
      this.progressBar.Show();
    }

    /// <summary>
    /// The OnUpdateInformation event implementation.
    /// </summary>
    /// <param name="sender">
    /// The event sender
    /// </param>
    /// <param name="updateEventArgs">
    /// The button click event arguments
    /// </param>
    private void CurrentOperationOnUpdateInformation(object sender, string updateEventArgs)
    {
      // Invoke is synchronous, so the worker waits until the window's text has been updated.
      this.pgDispatcher.Invoke(this.update, new object[] { updateEventArgs });
    }

    /// <summary>
    /// Updates the information text.
    /// </summary>
    /// <param name="message">
    /// The message of the progress bar updating operation
    /// </param>
    private void UpdateTextInformation(string message)
    {
      this.progressBar.ProgressText = message;
    }
  }
}
