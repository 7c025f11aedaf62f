using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Tordadex.MsiEditor.Wpf.Controls
{
    /// <summary>
    /// A text box (tbMain) for a name edited in a tree: MainText follows the text, and HasError
    /// tells whether one of the ErrorValidationRules refuses it (its message is the tool tip).
    /// </summary>
    public class CustomValidationControl : UserControl
    {
        public static readonly DependencyProperty MainTextProperty =
            DependencyProperty.Register("MainText", typeof(string), typeof(CustomValidationControl), new PropertyMetadata(null, OnMainTextChanged));

        public static readonly DependencyProperty HasErrorProperty =
            DependencyProperty.Register("HasError", typeof(bool), typeof(CustomValidationControl));

        public CustomValidationControl()
        {
            ErrorValidationRules = new Collection<ValidationRule>();
            tbMain = new TextBox();
            // Changes made by typing reach MainText here, and every change of the text is
            // validated, including one that comes from MainText.
            tbMain.TextChanged += (sender, e) =>
                {
                    // SetCurrentValue keeps a binding on MainText, where SetValue would replace
                    // it.
                    SetCurrentValue(MainTextProperty, tbMain.Text);
                    Validate();
                };
            Content = tbMain;
        }

        /// <summary>
        /// The text box of the control.
        /// </summary>
        public TextBox tbMain { get; private set; }

        public string MainText
        {
            get { return (string)GetValue(MainTextProperty); }
            set { SetValue(MainTextProperty, value); }
        }

        public bool HasError
        {
            get { return (bool)GetValue(HasErrorProperty); }
            private set { SetValue(HasErrorProperty, value); }
        }

        public Collection<ValidationRule> ErrorValidationRules { get; }

        private static void OnMainTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (CustomValidationControl)d;
            // The equality check ends the loop: writing tbMain.Text raises TextChanged, which sets
            // MainText again to the same text.
            if (control.tbMain.Text != (string)e.NewValue)
            {
                control.tbMain.Text = (string)e.NewValue;
            }
        }

        private void Validate()
        {
            // Rules run in order, and the first refusal wins without asking later rules. With no
            // rules the text is always valid.
            var error = ErrorValidationRules.Select(rule => rule.Validate(tbMain.Text, CultureInfo.CurrentCulture)).FirstOrDefault(result => !result.IsValid);
            HasError = error != null;
            // A refusal without error content shows an empty tool tip but still marks the error.
            tbMain.ToolTip = error == null || error.ErrorContent == null ? null : error.ErrorContent.ToString();
            tbMain.Background = error == null ? SystemColors.WindowBrush : Brushes.MistyRose;
        }
    }
}
