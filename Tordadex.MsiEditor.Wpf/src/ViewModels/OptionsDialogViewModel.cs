namespace Tordadex.MsiEditor.Wpf.ViewModels
{
  using System;
  using System.Globalization;
  using System.Windows;

  using Tordadex.MsiEditor.Wpf.Commands;
  using Tordadex.MsiEditor.Wpf.Configuration;

  /// <summary>
  /// The options dialog view model.
  /// </summary>
  public class OptionsDialogViewModel : ViewModelBase
  {
    /// <summary>
    /// The language.
    /// </summary>
    private LanguageType language;

    /// <summary>
    /// Initializes a new instance of the <see cref="OptionsDialogViewModel"/> class.
    /// </summary>
    public OptionsDialogViewModel()
    {
      // Loads current settings before the commands exist, so the dialog opens showing the stored
      // values.
      this.LoadModel();

      this.Apply = new Command(param => this.SaveSettings(), null);
      this.Ok = new Command(
        param =>
          {
            this.SaveSettings();
            // Ok saves before raising WindowClose. Cancel only raises it, so unapplied edits are
            // dropped, but anything already saved by Apply stays.
            this.OnWindowClose(param);
          }, 
        null);

      this.Cancel = new Command(this.OnWindowClose, null);
    }

    /// <summary>
    /// The window close event handler.
    /// </summary>
    public event EventHandler WindowClose;


    public Command Apply { get; set; }

    public Command Ok { get; set; }

    public Command Cancel { get; set; }

    private bool? isAutoSaveHistory;

    #region Properties
    /// <summary>
    /// Gets if user wants the history to be autosaved
    /// </summary>
    public bool? IsAutoSaveHistory
    {
        get
        {
            return isAutoSaveHistory;
        }

        set
        {
            // Null is stored as false, so after LoadModel the getter never returns null.
            this.isAutoSaveHistory = value ?? false;
            this.OnPropertyChanged("IsAutoSaveHistory");
        }
    }

    /// <summary>
    /// Gets or sets the language.
    /// </summary>
    public LanguageType Language
    {
      get
      {
            return this.language;
      }

      set
      {
            // PropertyChanged is raised only on a real change.
            if (this.language != value)
            {
                this.language = value;
                this.OnPropertyChanged("Language");
            }
      }
    }

    #endregion

    #region Methods

    /// <summary>
    /// The load_model.
    /// </summary>
    private void LoadModel()
    {
      this.Language = GeneralConfig.Language;
      this.IsAutoSaveHistory = GeneralConfig.IsAutoSaveHistory;
    }

    /// <summary>
    /// The save settings.
    /// </summary>
    private void SaveSettings()
    {
      if (GeneralConfig.Language != this.language)
      {
        GeneralConfig.Language = this.language;
      }

      // The UI culture is reapplied on every save, even when the language is unchanged. Any
      // unlisted language falls back to en-US.
      switch (this.Language)
      {
        case LanguageType.English:
            TranslationByMarkupExtension.TranslationManager.Instance.CurrentLanguage = new CultureInfo("en-US");
          break;

        case LanguageType.German:
            TranslationByMarkupExtension.TranslationManager.Instance.CurrentLanguage = new CultureInfo("de-DE");
          break;

        default:
            TranslationByMarkupExtension.TranslationManager.Instance.CurrentLanguage = new CultureInfo("en-US");
          break;
      }

      // Both values are assigned before the single Save call persists them.
      GeneralConfig.IsAutoSaveHistory = this.IsAutoSaveHistory;

      GeneralConfig.Save();
    }

    /// <summary>
    /// The on window close.
    /// </summary>
    /// <param name="param">
    /// The parameter is always ignored.
    /// </param>
    private void OnWindowClose(object param)
    {
      // With no subscriber, Ok only saves and the window stays open.
      if (this.WindowClose != null)
      {
        this.WindowClose(this, EventArgs.Empty);
      }
    }
    #endregion
  }
}
