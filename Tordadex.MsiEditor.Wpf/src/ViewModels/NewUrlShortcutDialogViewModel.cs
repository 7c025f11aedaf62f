namespace Tordadex.MsiEditor.Wpf.ViewModels
{
  using System.Windows;
  using System.Windows.Input;

  using Tordadex.MsiEditor.Wpf.Commands;

  /// <summary>
  /// The new url shortcut dialog view model.
  /// </summary>
  public class NewUrlShortcutDialogViewModel : ViewModelBase
  {
    /// <summary>
    /// The url.
    /// </summary>
    private string url;

    #region Properties

    /// <summary>
    /// Gets or sets the url.
    /// </summary>
    public string Url
    {
      get
      {
        return this.url;
      }

      set
      {
        this.url = value;
        this.OnPropertyChanged("Url");
      }
    }

    #endregion

    #region Commands

    /// <summary>
    /// The add shortcut command.
    /// </summary>
    public ICommand AddShortcutCommand
    {
      get
      {
        // A new Command is built on every get. It is enabled only while the url field is
        // non-empty.
        return new Command(
          this.AddShortcut, 
          param =>
          {
            return !string.IsNullOrEmpty(this.url);
          });
      }
    }

    /// <summary>
    /// The close window command.
    /// </summary>
    public ICommand CloseWindowCommand
    {
      get
      {
        return new Command(
          x =>
            {
              var window = x as Window;
              if (window != null)
              {
                window.Close();
              }
            }, 
          null);
      }
    }

    /// <summary>
    /// The enter key text box command.
    /// </summary>
    public Command EnterKeyTextBoxCommand
    {
      get
      {
        // Pressing Enter in the text box uses the same action and enable rule as the Add button.
        return new Command(
          this.AddShortcut, 
          par =>
          {
            return !string.IsNullOrEmpty(this.url);
          });
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// The add shortcut.
    /// </summary>
    /// <param name="param">
    /// The param.
    /// </param>
    private void AddShortcut(object param)
    {
      // The parameter must be the dialog window. Any other value leaves the dialog open with no
      // result.
      var window = param as Window;
      if (window == null)
      {
        return;
      }

      // Setting true makes the caller's ShowDialog return true, which signals that the shortcut
      // should be added.
      window.DialogResult = true;
      window.Close();
    }

    #endregion
  }
}
