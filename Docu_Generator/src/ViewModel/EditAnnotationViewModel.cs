/*
 * Backs the dialog for adding or editing a screenshot's RTF annotation. The constructor chooses
 * add or edit texts by whether the screenshot already has an annotation, and seeds Annotation and
 * ImageSource from it. The view passes its FlowDocument to AddSaveCommand, which saves it back to
 * RTF, writes the result onto the screenshot and asks the view to close. CancelCommand only
 * requests the close, so the screenshot keeps its previous annotation.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using Docu_Generator.Common;
using TranslationByMarkupExtension;
using Docu_Generator.Tools;

namespace Docu_Generator.ViewModel
{
    public class EditAnnotationViewModel : ViewModelBase
    {
        private string annotation;
        private string title;
        private string addSaveButtonContent;
        private string imageSource;
        /// <summary>
        /// The screenshot being annotated; only AddSaveCommnadExecute writes back to it, so
        /// cancelling leaves it untouched.
        /// </summary>
        private ScreenshotItemViewModel currentScreenshot;

        private RelayCommand addSaveCommnad;
        private RelayCommand cancelCommnad;

        public EditAnnotationViewModel(ScreenshotItemViewModel item)
        {
            currentScreenshot = item;

            // A null or empty annotation means add mode; any other value means edit mode, and the
            // stored RTF is loaded unchanged.
            if (string.IsNullOrEmpty(item.Annotation))
            {
                Title = TranslationManager.Instance.Translate("EditAnnotationView.AddTitle") as string;
                AddSaveButtonContent = TranslationManager.Instance.Translate("EditAnnotationView.AddButton") as string;
                // Seeds the editor with a minimal RTF document holding one empty paragraph, so the
                // bound editor receives RTF markup even when nothing was written yet.
                Annotation = "{\\rtf1\\ansi\\ansicpg1252\\uc1\\htmautsp\\deff2{\\fonttbl{\\f0\\fcharset0 Times New Roman;}{\\f2\\fcharset0 Segoe UI;}}{\\colortbl\\red0\\green0\\blue0;\\red255\\green255\\blue255;}\\loch\\hich\\dbch\\pard\\plain\\ltrpar\\itap0{\\lang1033\\fs18\\f2\\cf0 \\cf0\\ql{\\f2 \\li0\\ri0\\sa0\\sb0\\fi0\\ql\\par}}}";
            }
            else
            {
                Title = TranslationManager.Instance.Translate("EditAnnotationView.EditTitle") as string;
                AddSaveButtonContent = TranslationManager.Instance.Translate("EditAnnotationView.SaveButton") as string;
                Annotation = item.Annotation;
            }

            ImageSource = item.Source;
        }

        public string Title
        {
            get 
            {
                return title;
            }

            set 
            {
                title = value;
                RaisePropertyChanged("Title");
            }
        }

        public string AddSaveButtonContent
        {
            get
            {
                return addSaveButtonContent;
            }

            set
            {
                addSaveButtonContent = value;
                RaisePropertyChanged("AddSaveButtonContent");
            }
        }

        public string Annotation
        {
            get
            {
                return annotation;
            }

            set
            {
                annotation = value;
                RaisePropertyChanged("Annotation");
            }
        }

        public string ImageSource
        {
            get
            {
                return imageSource;
            }

            set
            {
                imageSource = value;
                RaisePropertyChanged("ImageSource");
            }
        }

        public ScreenshotItemViewModel CurrentScreenshot 
        {
            get { return currentScreenshot; }
        }

        public ICommand CancelCommand
        {
            get
            {
                if (cancelCommnad == null)
                {
                    // CanExecute always returns true and the command parameter is ignored.
                    cancelCommnad = new RelayCommand(param => this.CancelCommandExecute(), param => true);
                }

                return cancelCommnad;
            }
        }

        public ICommand AddSaveCommand
        {
            get
            {
                if (addSaveCommnad == null)
                {
                    // The command parameter is expected to be the view's FlowDocument, passed
                    // through from the binding.
                    addSaveCommnad = new RelayCommand(AddSaveCommnadExecute, param => true);
                }

                return addSaveCommnad;
            }
        }

        private void AddSaveCommnadExecute(object param)
        {
            var document = param as FlowDocument;
            // Any other parameter, including null, makes the command do nothing and leaves the
            // dialog open.
            if (document == null)
            {
                return;
            }

            // The range spans the whole document, from ContentStart to ContentEnd, so every block
            // is saved.
            TextRange range = new TextRange(document.ContentStart, document.ContentEnd);
            MemoryStream stream = new MemoryStream();
            range.Save(stream, DataFormats.Rtf);
            // Turns the RTF bytes written by TextRange.Save into the string kept in Annotation.
            Annotation = Encoding.UTF8.GetString(stream.ToArray());

            // Updated before the close request, so the screenshot already holds the new RTF when
            // the listener sees IsCancel set to false.
            currentScreenshot.Annotation = Annotation;

            RaiseRequestClose(this, new EditAnnotationArgs() { IsCancel = false });
        }

        private void CancelCommandExecute()
        {
            // IsCancel set to true tells the close handler the edit was discarded.
            RaiseRequestClose(this, new EditAnnotationArgs() { IsCancel = true });
        }
    }
}
