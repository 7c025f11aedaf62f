/*
 * Wraps one ScreenshotItem model for data binding. Its properties read and write the model
 * directly and raise change notifications, including ones for derived properties. Its commands
 * copy the image to the clipboard, remove the screenshot and open an annotation editor. These
 * share the static RecordScenarioViewModel.AnotationWindow list with every other item, so one
 * editor per screenshot can be found again and closed on removal. A Guid made per instance
 * identifies the item when open editor windows are matched.
 */
namespace Docu_Generator.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using Docu_Generator.Common;
    using Docu_Generator.Common.Configuration;
    using Docu_Generator.Common.Model;
    using TranslationByMarkupExtension;
    using Docu_Generator.Tools;
    using Docu_Generator.View;

    /// <summary>
    /// View model representation of screenshot entry
    /// </summary>
    public class ScreenshotItemViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Screenshot entry model
        /// </summary>
        private readonly ScreenshotItem screenshot;

        /// <summary>
        /// Commands
        /// </summary>
        private RelayCommand editAnnotationClicked, removeScreenshotClicked, copyScreenshotClicked;

        /// <summary>
        /// Unique identifier
        /// </summary>
        private Guid unique;

        /// <summary>
        /// Parent view model
        /// </summary>
        private readonly RecordScenarioViewModel parentViewModel;

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="screenshot">
        /// screenshot entry model
        /// </param>
        public ScreenshotItemViewModel(ScreenshotItem screenshot, RecordScenarioViewModel parentViewModel)
        {
            this.screenshot = screenshot;
            this.parentViewModel = parentViewModel;
            // The Guid is new for every view model, so two view models that wrap the same model
            // still get different identifiers.
            unique = Guid.NewGuid();
        }

        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets path to screenshot image
        /// </summary>
        public string Source
        {
            get
            {
                return this.screenshot.Source;
            }
            set
            {
                this.screenshot.Source = value;
                this.RaisePropertyChanged("Source");
            }
        }

        /// <summary>
        /// Gets or sets entry annotation
        /// </summary>
        public string Annotation
        {
            get
            {
                return this.screenshot.Annotation;
            }
            set
            {
                this.screenshot.Annotation = value;
                this.RaisePropertyChanged("Annotation");
                // HasAnnotation and AnnotationButtonText are computed from the model, so bound
                // controls only update if they are notified here as well.
                this.RaisePropertyChanged("HasAnnotation");
                this.RaisePropertyChanged("AnnotationButtonText");
            }
        }

        /// <summary>
        /// Gets a value indicating whether entry has annotation
        /// </summary>
        public bool HasAnnotation
        {
            get 
            {
                return this.screenshot.HasAnnotation; 
            }
        }

        /// <summary>
        /// Annotation button text in screnshot control. Changed depending on whether screen is annoteted.
        /// </summary>
        public string AnnotationButtonText
        {
            get
            {
                // The tooltip switches between the edit and add texts depending on whether the
                // model already holds an annotation.
                return this.HasAnnotation
                           ? ResxTranslationProvider.TranslateFromResource("RecordScenarioView.EditAnnotationToolTip")
                           : ResxTranslationProvider.TranslateFromResource("RecordScenarioView.AddAnnotationToolTip");
            }
        }

        public Guid UniqeIdentifier
        {
            get { return unique; }
        }
        
        #endregion

        #region Commands
        /// <summary>
        /// Remove screenshot command
        /// </summary>
        public ICommand RemoveScreenshotClicked
        {
            get
            {
                // Each command is created on first read and cached; its CanExecute always returns
                // true.
                return this.removeScreenshotClicked ??
                       (this.removeScreenshotClicked =
                        new RelayCommand(param => this.RemoveScreenshotClickedExecute(), param => true));
            }
        }

        public ICommand EditAnnotationClicked
        {
            get
            {
                return this.editAnnotationClicked ??
                       (this.editAnnotationClicked =
                        new RelayCommand(param => this.EditAnnotationClickedExecute(), param => true));
            }
        }

        public ICommand CopyScreenshotClicked
        {
            get
            {
                return this.copyScreenshotClicked ??
                       (this.copyScreenshotClicked =
                        new RelayCommand(param => this.CopyScreenshotToClipboard(), param => true));
            }
        }
        #endregion

        #region Commands functions

        void CopyScreenshotToClipboard()
        {
            // new Uri(string) needs an absolute path or URI, so a relative Source throws
            // UriFormatException.
            BitmapImage image = new BitmapImage(new Uri(this.Source));
            Clipboard.SetImage(image);
        }
        private void RemoveScreenshotClickedExecute()
        {
            // With quiet deletion configured, the item is removed at once. Otherwise the removal
            // is handed to the parent's confirmation dialog as its callback.
            if (SessionConfiguration.Instance.IsDeleteScreenshotQuite)
            {
                RemoveScreenshotCalback();
            }
            else
            {
                parentViewModel.ShowDeleteScreenshotConfirmDialog(RemoveScreenshotCalback, null);
            }
        }

        private void RemoveScreenshotCalback()
        {
            // The model leaves the repository first; then any annotation editor showing this item
            // is closed.
            ScreenshotRepository.Instance.Remove(this.screenshot);
            if (RecordScenarioViewModel.AnotationWindow != null)
            {
                try
                {
                    EditAnnotationView toRemove = null;
                    // The shared list cannot be changed while it is being enumerated, so the match
                    // is remembered and removed after the loop. Every matching editor is closed,
                    // but only the last one found is taken out of the list.
                    foreach (var editAnnotationView in RecordScenarioViewModel.AnotationWindow)
                    {
                        var editAnnViewModel = editAnnotationView.DataContext as EditAnnotationViewModel;
                        if (editAnnViewModel == null)
                        {
                            return;
                        }
                        if (editAnnViewModel.CurrentScreenshot.Equals(this))
                        {
                            editAnnotationView.Close();
                            toRemove = editAnnotationView;
                        }
                    }

                    if (toRemove != null)
                    {
                        RecordScenarioViewModel.AnotationWindow.Remove(toRemove);
                    }
                }
                catch
                {
                    ;
                } 
            }
        }
        /// <summary>
        /// Open edit annotation window
        /// </summary>
        private void EditAnnotationClickedExecute()
        {
            // Open editors are found through Application.Current.Windows and matched by
            // UniqeIdentifier, not by reference.
            EditAnnotationView alreadyOpenedAnotationView = null;
            try
            {
                IEnumerable<Window> openedWindows = from Window item in Application.Current.Windows where item is EditAnnotationView select item;
                foreach (var openedWindow in openedWindows)
                {
                    EditAnnotationView editAnotationView = openedWindow as EditAnnotationView;
                    if (editAnotationView != null)
                    {
                        var viewModel = editAnotationView.DataContext as EditAnnotationViewModel;
                        if (viewModel != null)
                        {
                            if (viewModel.CurrentScreenshot.UniqeIdentifier == this.UniqeIdentifier)
                            {
                                alreadyOpenedAnotationView = editAnotationView;
                            }
                        }
                    }
                }
            }
            catch
            {
                ;
            }
            
            // An existing editor for this screenshot is brought forward instead of opening a
            // second one.
            if (alreadyOpenedAnotationView != null)
            {
                alreadyOpenedAnotationView.Activate();
            }
            else
            {
                EditAnnotationView anotationWindow = new EditAnnotationView(this);
                if (RecordScenarioViewModel.AnotationWindow == null)
                {
                    // The shared list is created lazily by the first item that opens an editor.
                    RecordScenarioViewModel.AnotationWindow = new List<EditAnnotationView>();
                }
                // Registering the editor lets RemoveScreenshotCalback close it if this screenshot
                // is deleted.
                RecordScenarioViewModel.AnotationWindow.Add(anotationWindow);
                // An owned window stays above its owner and is minimized and closed with it. The
                // cast throws if WindowObject is not a Window.
                anotationWindow.Owner = (Window) this.parentViewModel.WindowObject;
                anotationWindow.Show();
            }
        }
        #endregion
    }
}
