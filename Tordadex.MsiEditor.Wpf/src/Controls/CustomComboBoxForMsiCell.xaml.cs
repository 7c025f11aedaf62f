/*
 * Wraps an inner combo box, MsiCellComboBoxControl, for editing one MSI cell value and checks its
 * typed text against two sets of validation rules. Once the inner control has loaded, the code
 * finds the editable text box in its template and hooks that text box's TextChanged event. Each
 * text change runs the warning rules and then the error rules against the current text. The
 * results are published through HasWarning, WarningToolTip, HasError and ErrorToolTip, and the
 * error result is pushed back into the inner control's IsValid. The constructor creates both rule
 * collections, so they are never null when the first text change arrives.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Tordadex.MsiEditor.Wpf.Controls
{
    public partial class CustomComboBoxForMsiCell
    {
        #region Depency properties
        /// <summary>
        /// Message of the first warning rule that rejects the current text; every validation pass
        /// clears it to an empty string before the rules run.
        /// </summary>
        public static readonly DependencyProperty WarningToolTipProperty = DependencyProperty.Register("WarningToolTip", typeof(string), typeof(CustomComboBoxForMsiCell));
        
        /// <summary>
        /// Defaults to true through its metadata, unlike the other boolean properties here, which
        /// fall back to false.
        /// </summary>
        public static readonly DependencyProperty IsEditableValueProperty = DependencyProperty.Register("IsEditableValue", typeof(bool), typeof(CustomComboBoxForMsiCell), new PropertyMetadata(true));
        
        /// <summary>
        /// Message of the first error rule that rejects the current text, written by
        /// ValidateCurrentText.
        /// </summary>
        public static readonly DependencyProperty ErrorToolTipProperty = DependencyProperty.Register("ErrorToolTip", typeof(string), typeof(CustomComboBoxForMsiCell));
        
        public static readonly DependencyProperty ShowSpinnerProperty =
                    DependencyProperty.Register(
                     "ShowSpinner",
                     typeof(bool),
                     typeof(CustomComboBoxForMsiCell), new UIPropertyMetadata(false)
                    );

        /// <summary>
        /// True while at least one warning rule rejects the current text; every validation pass
        /// first resets it to false.
        /// </summary>
        public static readonly DependencyProperty HasWarningProperty = DependencyProperty.Register("HasWarning", typeof(bool), typeof(CustomComboBoxForMsiCell));

        /// <summary>
        /// True while at least one error rule rejects the current text; TextBoxTextChanged turns it
        /// into the inner control's IsValid.
        /// </summary>
        public static readonly DependencyProperty HasErrorProperty = DependencyProperty.Register("HasError", typeof(bool), typeof(CustomComboBoxForMsiCell));

        /// <summary>
        /// Registered without a default value because a reference-type default in metadata would be
        /// one collection shared by every instance; the constructor gives each control its own
        /// collection instead.
        /// </summary>
        public static readonly DependencyProperty WarningValidationRulesProperty = DependencyProperty.Register("WarningValidationRules", typeof(Collection<ValidationRule>), typeof(CustomComboBoxForMsiCell));

        public static readonly DependencyProperty ErrorValidationRulesProperty = DependencyProperty.Register("ErrorValidationRules", typeof(Collection<ValidationRule>), typeof(CustomComboBoxForMsiCell));

        public static readonly DependencyProperty DisallowInvalidValueProperty = DependencyProperty.Register("DisallowInvalidValue", typeof(bool), typeof(CustomComboBoxForMsiCell));
        
        /// <summary>
        /// These properties have no change callback, so setting them runs no logic in this class.
        /// </summary>
        public static readonly DependencyProperty FieldNameProperty = DependencyProperty.Register("FieldName", typeof(string), typeof(CustomComboBoxForMsiCell));

        public static readonly DependencyProperty TableNameProperty = DependencyProperty.Register("TableName", typeof(string), typeof(CustomComboBoxForMsiCell));

        public static readonly DependencyProperty KeysValuesProperty = DependencyProperty.Register("KeysValues", typeof(string), typeof(CustomComboBoxForMsiCell));

        public static readonly DependencyProperty MsiProperty = DependencyProperty.Register("Msi", typeof(Msi), typeof(CustomComboBoxForMsiCell));

        public static readonly DependencyProperty AddRemoveRowProperty = DependencyProperty.Register("AddRemoveRow", typeof(bool), typeof(CustomComboBoxForMsiCell));

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(CustomComboBoxForMsiCell));

        public static readonly DependencyProperty ItemsSourceProperty =
                    DependencyProperty.Register(
                     "ItemsSource",
                     typeof(IEnumerable),
                     typeof(CustomComboBoxForMsiCell)
                    );

        public static readonly DependencyProperty ItemTemplateProperty =
                    DependencyProperty.Register(
                     "ItemTemplate",
                     typeof(DataTemplate),
                     typeof(CustomComboBoxForMsiCell)
                    );
        #endregion
        public bool ShowSpinner
        {
            get { return (bool)GetValue(ShowSpinnerProperty); }
            set { SetValue(ShowSpinnerProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public string WarningToolTip
        {
            get { return (string)GetValue(WarningToolTipProperty); }
            private set { SetValue(WarningToolTipProperty, value); }
        }

        public bool IsEditableValue
        {
            get { return (bool)GetValue(IsEditableValueProperty); }
            set { SetValue(IsEditableValueProperty, value); }
        }
        
        public string ErrorToolTip
        {
            get { return (string)GetValue(ErrorToolTipProperty); }
            private set { SetValue(ErrorToolTipProperty, value); }
        }

        public string FieldName
        {
            get { return (string)GetValue(FieldNameProperty); }
            set { SetValue(FieldNameProperty, value); }
        }

        public string TableName
        {
            get { return (string)GetValue(TableNameProperty); }
            set { SetValue(TableNameProperty, value); }
        }

        public string KeysValues
        {
            get { return (string)GetValue(KeysValuesProperty); }
            set { SetValue(KeysValuesProperty, value); }
        }

        public Msi Msi
        {
            get { return (Msi)GetValue(MsiProperty); }
            set { SetValue(MsiProperty, value); }
        }

        public bool AddRemoveRow
        {
            get { return (bool)GetValue(AddRemoveRowProperty); }
            set { SetValue(AddRemoveRowProperty, value); }
        }

        public bool HasWarning
        {
            get { return (bool)GetValue(HasWarningProperty); }
            private set { SetValue(HasWarningProperty, value); }
        }

        public bool HasError
        {
            get { return (bool)GetValue(HasErrorProperty); }
            private set { SetValue(HasErrorProperty, value); }
        }

        public Collection<ValidationRule> WarningValidationRules
        {
            get { return (Collection<ValidationRule>)GetValue(WarningValidationRulesProperty); }
            set { SetValue(WarningValidationRulesProperty, value); }
        }

        public Collection<ValidationRule> ErrorValidationRules
        {
            get { return (Collection<ValidationRule>)GetValue(ErrorValidationRulesProperty); }
            set { SetValue(ErrorValidationRulesProperty, value); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// The template used to display the content of the drop-down area.
        /// </summary>
        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        /// <summary>
        /// The rule collections are assigned before InitializeComponent so they exist before markup
        /// or callers touch them. Loaded is hooked only after InitializeComponent because
        /// MsiCellComboBoxControl is created by it.
        /// </summary>
        public CustomComboBoxForMsiCell()
        {
            WarningValidationRules = new Collection<ValidationRule>();
            ErrorValidationRules = new Collection<ValidationRule>();
            InitializeComponent();

            MsiCellComboBoxControl.Loaded += MsiCellComboBoxControlLoaded;
        }

        /// <summary>
        /// Subscribe to TextChanged when our internal MsiCellComboBoxControl template is applied and we have access to its internals
        /// </summary>
        private void MsiCellComboBoxControlLoaded(object sender, RoutedEventArgs e)
        {
            // The editable text box exists only as a named part of the combo box template, and the
            // template has been applied by the time Loaded fires. If the template has no such
            // part, FindName yields null and no validation is wired.
            var internalTextBox = MsiCellComboBoxControl.Template.FindName("PART_EditableTextBox", MsiCellComboBoxControl) as TextBox;
            if (internalTextBox != null)
            {
                internalTextBox.TextChanged += TextBoxTextChanged;
            }
        }

        /// <summary>
        /// Runs the rules against the inner combo box's text with the current culture; warnings and
        /// errors are evaluated independently, so both flags can end up true.
        /// </summary>
        private void ValidateCurrentText()
        {
            //re-init error markers
            HasError = false;
            HasWarning = false;
            WarningToolTip = string.Empty;

            if (WarningValidationRules != null)
            {
                // The query is lazy, so each rule's Validate runs only as the loop pulls its
                // result, and the break after the first failure stops it. For example, with three
                // warning rules where the second fails, Validate is called twice and the tooltip
                // takes the second rule's message.
                var results = from warningValidationRule in WarningValidationRules
                              select warningValidationRule.Validate(MsiCellComboBoxControl.Text, CultureInfo.CurrentCulture);

                foreach (var result in results.Where(result => !result.IsValid))
                {
                    // Only invalid results reach this loop, so this always sets true.
                    HasWarning = !result.IsValid;
                    // A failing rule with null ErrorContent still raises the flag but leaves an
                    // empty tooltip.
                    WarningToolTip = result.ErrorContent != null ? result.ErrorContent.ToString() : string.Empty;
                    break;
                }
            }

            // Error rules run even when a warning was already found.
            if (ErrorValidationRules != null)
            {
                var results = from errorValidationRules in ErrorValidationRules
                              select errorValidationRules.Validate(MsiCellComboBoxControl.Text, CultureInfo.CurrentCulture);

                foreach (var result in results.Where(result => !result.IsValid))
                {
                    HasError = !result.IsValid;
                    ErrorToolTip = result.ErrorContent != null ? result.ErrorContent.ToString() : string.Empty;
                    break;
                }
            }
        }

        private void TextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            ValidateCurrentText();
            // Only errors mark the inner control invalid; a warning alone leaves IsValid true.
            MsiCellComboBoxControl.IsValid = !HasError;
        }
    }
}
