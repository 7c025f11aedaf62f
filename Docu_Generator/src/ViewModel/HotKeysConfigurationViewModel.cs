/*
 * Backs a hotkey settings dialog: each hotkey property loads its value from GeneralConfiguration
 * the first time it is read and then holds the edited value in its own field. Nothing is written
 * back until SaveCommand runs SaveExecute, which copies every property into the configuration,
 * calls Save and asks the view to close with IsCancel false. CancelCommand only requests the close
 * with IsCancel true, so pending edits stay in this view model and the configuration is left as it
 * was. BeginKeys offers the modifier combinations, and TakeScreenshotModeList offers the same
 * combinations plus a translated entry for no modifier.
 */
using System.Collections.Generic;
using Docu_Generator.Common;
using Docu_Generator.Common.Configuration;
using TranslationByMarkupExtension;
using Docu_Generator.Tools;

namespace Docu_Generator.ViewModel
{
    public class HotKeysConfigurationViewModel : ViewModelBase
    {
        private string startBegin;
        private string startEnd;
        private string stopBegin;
        private string stopEnd;
        private string pauseBegin;
        private string pauseEnd;
        private string freeBegin;
        private string manualBegin;
        private string manualEnd;
        private string annotationBegin;
        private string annotationEnd;
        private RelayCommand saveCommand;
        private RelayCommand cancelCommand;
        /// <summary>
        /// Built on the first read of TakeScreenshotModeList and reused after that.
        /// </summary>
        private List<string> takeScreenshotMode;
        /// <summary>
        /// The seven modifier combinations shown as begin-key choices; BeginKeys returns this same
        /// instance.
        /// </summary>
        private readonly List<string> beginKeys = new List<string> { "Alt", "Alt + Ctrl", "Alt + Ctrl + Shift", "Alt + Shift", "Ctrl", "Ctrl + Shift", "Shift" };

        /// <summary>
        /// Looked up from the translation manager on every read, whereas TakeScreenshotModeList
        /// keeps the text it had when the list was first built.
        /// </summary>
        public string NoneKeyText
        {
            get
            {
                return TranslationManager.Instance["HotKeysView.NoneKeyText"];
            }
        }

        public List<string> TakeScreenshotModeList
        {
            // The list copies beginKeys before adding the none entry, so BeginKeys keeps its 7
            // items while this list has 8.
            get { return takeScreenshotMode ?? (takeScreenshotMode = new List<string>(beginKeys) { NoneKeyText }); }
        }

        public List<string> BeginKeys
        {
            get
            {
                return beginKeys;
            }
        }

        public string StartBegin
        {
            get
            {
                // The same lazy pattern is used by every hotkey property: setting one to null
                // makes the next read load the configured value again.
                return startBegin ?? (startBegin = GeneralConfiguration.HotKeysBkStartRecord);
            }
            set
            {
                startBegin = value;
                RaisePropertyChanged("StartBegin");
            }
        }

        public string StartEnd
        {
            get
            {
                return startEnd ?? (startEnd = GeneralConfiguration.HotKeysEkStartRecord);
            }
            set
            {
                startEnd = value;
                RaisePropertyChanged("StartEnd");
            }
        }

        public string StopBegin
        {
            get
            {
                return stopBegin ?? (stopBegin = GeneralConfiguration.HotKeysBkStopRecord);
            }
            set
            {
                stopBegin = value;
                RaisePropertyChanged("StopBegin");
            }
        }

        public string StopEnd
        {
            get
            {
                return stopEnd ?? (stopEnd = GeneralConfiguration.HotKeysEkStopRecord);
            }
            set
            {
                stopEnd = value;
                RaisePropertyChanged("StopEnd");
            }
        }

        public string PauseBegin
        {
            get
            {
                return pauseBegin ?? (pauseBegin = GeneralConfiguration.HotKeysBkPauseRecord);
            }
            set
            {
                pauseBegin = value;
                RaisePropertyChanged("PauseBegin");
            }
        }

        public string PauseEnd
        {
            get
            {
                return pauseEnd ?? (pauseEnd = GeneralConfiguration.HotKeysEkPauseRecord);
            }
            set
            {
                pauseEnd = value;
                RaisePropertyChanged("PauseEnd");
            }
        }

        public string FreeBegin
        {
            get
            {
                // When the configuration says no key is used for free snapshots, the translated
                // none text is shown instead of the stored key, so it matches the last entry of
                // TakeScreenshotModeList.
                return freeBegin ?? (freeBegin = GeneralConfiguration.IsNoneKeySnapshotOn ? NoneKeyText : GeneralConfiguration.HotKeysMakeFreeSnapshot);
            }
            set
            {
                freeBegin = value;
                RaisePropertyChanged("FreeBegin");
            }
        }

        public string AnnotationBegin
        {
            get
            {
                return annotationBegin ?? (annotationBegin = GeneralConfiguration.HotKeysBkAnnotation);
            }
            set
            {
                annotationBegin = value;
                RaisePropertyChanged("AnnotationBegin");
            }
        }

        public string AnnotationEnd
        {
            get
            {
                return annotationEnd ?? (annotationEnd = GeneralConfiguration.HotKeysEkAnnotation);
            }
            set
            {
                annotationEnd = value;
                RaisePropertyChanged("AnnotationEnd");
            }
        }

        public string ManualBegin
        {
            get
            {
                return manualBegin ?? (manualBegin = GeneralConfiguration.HotKeysBkScrn);
            }
            set
            {
                manualBegin = value;
                RaisePropertyChanged("ManualBegin");
            }
        }

        public string ManualEnd
        {
            get
            {
                return manualEnd ?? (manualEnd = GeneralConfiguration.HotKeysEkScrn);
            }
            set
            {
                manualEnd = value;
                RaisePropertyChanged("ManualEnd");
            }
        }

        public System.Windows.Input.ICommand SaveCommand
        {
            // The command can always run; there is no check that the chosen keys are complete or
            // distinct.
            get { return saveCommand ?? (saveCommand = new RelayCommand(param => SaveExecute(), param => true)); }
        }

        public System.Windows.Input.ICommand CancelCommand
        {
            // Requests the close without writing anything, so the edited fields are simply left
            // unsaved.
            get { return cancelCommand ?? (cancelCommand = new RelayCommand(param => RaiseRequestClose(this, new EditAnnotationArgs { IsCancel = true }), param => true)); }
        }

        /// <summary>
        /// Reads through the getters rather than the fields, so a setting the dialog never
        /// displayed still gets its configured value instead of null.
        /// </summary>
        private void SaveExecute()
        {
            GeneralConfiguration.HotKeysBkStartRecord = StartBegin;
            GeneralConfiguration.HotKeysEkStartRecord = StartEnd;
            GeneralConfiguration.HotKeysBkStopRecord = StopBegin;
            GeneralConfiguration.HotKeysEkStopRecord = StopEnd;
            GeneralConfiguration.HotKeysBkPauseRecord = PauseBegin;
            GeneralConfiguration.HotKeysEkPauseRecord = PauseEnd;
            // When the none entry is chosen, its display text itself is stored as the
            // free-snapshot key, and the flag tells the recorder that no key is needed.
            GeneralConfiguration.HotKeysMakeFreeSnapshot = FreeBegin;
            // For example, if FreeBegin holds the none text, the flag becomes true; any modifier
            // combination sets it to false.
            GeneralConfiguration.IsNoneKeySnapshotOn = FreeBegin == NoneKeyText;
            GeneralConfiguration.HotKeysBkScrn = ManualBegin;
            GeneralConfiguration.HotKeysEkScrn = ManualEnd;
            GeneralConfiguration.HotKeysBkAnnotation = AnnotationBegin;
            GeneralConfiguration.HotKeysEkAnnotation = AnnotationEnd;
            // Persists only after every value has been assigned, so a single Save call stores the
            // whole set.
            GeneralConfiguration.Save();
            // The close request comes after Save, so a listener reacting to the close sees the new
            // settings.
            RaiseRequestClose(this, new EditAnnotationArgs { IsCancel = false });
        }
    }
}
