using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Microsoft.Win32;
using Tordadex.MsiEditor.Wpf.ViewModels;

namespace Tordadex.MsiEditor.Wpf.Views
{
    /// <summary>
    /// The form of a new row: a field for each column (DataContext: the NewRowViewModels).
    /// </summary>
    public partial class NewRowWindow : Window
    {
        public NewRowWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closes the form when every required field is filled and no field holds a wrong value.
        /// </summary>
        private void OkClick(object sender, RoutedEventArgs e)
        {
            var wrong = ((IEnumerable<NewRowViewModel>)DataContext)
                .FirstOrDefault(field => !string.IsNullOrEmpty(field.ErrorText) || (field.IsRequired && string.IsNullOrEmpty(field.Value == null ? null : field.Value.ToString())));
            if (wrong != null)
            {
                MessageBox.Show(this, string.IsNullOrEmpty(wrong.ErrorText) ? TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("ErrorValueIsRequired") : wrong.ErrorText, wrong.ColumnName);
                return;
            }

            DialogResult = true;
        }

        /// <summary>
        /// A binary field takes the bytes of a file.
        /// </summary>
        private void BrowseClick(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = "All files (*.*)|*.*" };
            if (dialog.ShowDialog(this) == true)
            {
                ((NewRowViewModel)((FrameworkElement)sender).DataContext).Value = new MsiBinary { FilePath = dialog.FileName, Size = new FileInfo(dialog.FileName).Length };
            }
        }
    }
}
