/*
 * Hosts an editor for one screenshot's annotation: the constructor wraps the item in an
 * EditAnnotationViewModel, makes it the data context and loads the view model's Annotation text as
 * RTF into the rich text box. The view model ends the edit by raising RequestClose with
 * EditAnnotationArgs, which sets the dialog result or closes the window. On closing, the window
 * removes itself from the shared RecordScenarioViewModel.AnotationWindow collection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Markup;

using Docu_Generator.Common;
using Docu_Generator.ViewModel;

using DataFormats = System.Windows.DataFormats;
using RichTextBox = System.Windows.Controls.RichTextBox;
using Window = System.Windows.Window;

namespace Docu_Generator.View
{
    /// <summary>
    /// Interaction logic for EditAnnotationView.xaml
    /// </summary>
    public partial class EditAnnotationView
    {
        readonly EditAnnotationViewModel viewModel;

        public EditAnnotationView(ScreenshotItemViewModel item)
        {
            this.InitializeComponent();
            this.viewModel = new EditAnnotationViewModel(item);
            this.DataContext = this.viewModel;
            this.viewModel.RequestClose += this.ViewModelRequestClose;

            // Runs after the view model is created, because the RTF is read from its Annotation
            // property.
            this.LoadDocument();
        }

        void LoadDocument()
        {
            FlowDocument document = this.richTextBox.Document;
            var documentContent = new TextRange(document.ContentStart, document.ContentEnd);
            try
            {
                // The Annotation string is encoded as UTF-8 bytes and parsed as RTF, replacing the
                // whole document range.
                documentContent.Load(new MemoryStream(Encoding.UTF8.GetBytes(this.viewModel.Annotation)), DataFormats.Rtf);
            }
            catch (XamlParseException)
            {
                // When the stored text fails to parse, it is replaced in the view model with a
                // fixed minimal RTF document, which is then loaded so the editor opens with a
                // blank document.
                this.viewModel.Annotation = @"{\rtf1\ansi\ansicpg1252\uc1\htmautsp\deff2{\fonttbl{\f0\fcharset0 Times New Roman;}{\f2\fcharset0 Segoe UI;}}{\colortbl\red0\green0\blue0;\red255\green255\blue255;}\loch\hich\dbch\pard\plain\ltrpar\itap0{\lang1033\fs18\f2\cf0 \cf0\ql{\f2 \li0\ri0\sa0\sb0\fi0\ql\par}}}";
                documentContent.Load(new MemoryStream(Encoding.UTF8.GetBytes(this.viewModel.Annotation)), DataFormats.Rtf);
            }
            // Places the view and the caret after the last character, so typing continues the
            // existing annotation.
            this.richTextBox.ScrollToEnd();
            this.richTextBox.CaretPosition = this.richTextBox.Document.ContentEnd;
        }

        void ViewModelRequestClose(object sender, EventArgs e)
        {
            var args = e as EditAnnotationArgs;
            if (args == null)
            {
                return;
            }

            // If a result is already set, it is overwritten with the inverse of the cancel flag;
            // otherwise the window is closed directly.
            if (this.DialogResult != null)
            {
                this.DialogResult = !args.IsCancel;
            }
            else
            {
                this.Close();
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (RecordScenarioViewModel.AnotationWindow != null)
            {
                var window = RecordScenarioViewModel.AnotationWindow.FirstOrDefault(item => item.Equals(this));
                if (window != null)
                {
                    RecordScenarioViewModel.AnotationWindow.Remove(this);
                }
            }
            base.OnClosing(e);
        }

        void WindowLoaded(object sender, RoutedEventArgs e)
        {
            this.Activate();
            this.richTextBox.Focus();
        }
    }
}
