/*
 * Backs an MSI cell edit box that checks its text against two ordered lists of WPF validation
 * rules, one for warnings and one for errors. Each text change resets the validation flags, then
 * takes the message of the first failing rule in each list for the matching tooltip. The remaining
 * dependency properties are only stored here, with no change callbacks. HasWarning, HasError and
 * both tooltips have private setters, so only the validation pass changes them.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Tordadex.MsiEditor.Wpf.Helpers;

namespace Tordadex.MsiEditor.Wpf.Controls
{
    public partial class CustomValidationMsiCellEditBox
    {
        public static readonly DependencyProperty WarningToolTipProperty =
            DependencyProperty.Register("WarningToolTip", typeof(string), typeof(CustomValidationMsiCellEditBox));

        public static readonly DependencyProperty ErrorToolTipProperty =
            DependencyProperty.Register("ErrorToolTip", typeof(string), typeof(CustomValidationMsiCellEditBox));

        public static readonly DependencyProperty HasWarningProperty =
            DependencyProperty.Register("HasWarning", typeof(bool), typeof(CustomValidationMsiCellEditBox));

        public static readonly DependencyProperty HasErrorProperty =
            DependencyProperty.Register("HasError", typeof(bool), typeof(CustomValidationMsiCellEditBox));

        public static readonly DependencyProperty WarningValidationRulesProperty =
            DependencyProperty.Register("WarningValidationRules", typeof(Collection<ValidationRule>), typeof(CustomValidationMsiCellEditBox));

        public static readonly DependencyProperty ErrorValidationRulesProperty =
            DependencyProperty.Register("ErrorValidationRules", typeof(Collection<ValidationRule>), typeof(CustomValidationMsiCellEditBox));

        public static readonly DependencyProperty DisallowInvalidValueProperty =
            DependencyProperty.Register("DisallowInvalidValue", typeof(bool), typeof(CustomValidationMsiCellEditBox));

        public static readonly DependencyProperty FieldNameProperty = DependencyProperty.Register("FieldName", typeof(string), typeof(CustomValidationMsiCellEditBox));

        public static readonly DependencyProperty TableNameProperty = DependencyProperty.Register("TableName", typeof(string), typeof(CustomValidationMsiCellEditBox));

        public static readonly DependencyProperty KeysValuesProperty = DependencyProperty.Register("KeysValues", typeof(string), typeof(CustomValidationMsiCellEditBox));

        /// <summary>
        /// Msi, TableName, FieldName and KeysValues are not read by the validation in this file,
        /// which looks only at the edit box text.
        /// </summary>
        public static readonly DependencyProperty MsiProperty = DependencyProperty.Register("Msi", typeof(Msi), typeof(CustomValidationMsiCellEditBox));

        public static readonly DependencyProperty AddRemoveRowProperty = DependencyProperty.Register("AddRemoveRow", typeof(bool), typeof(CustomValidationMsiCellEditBox));

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(CustomValidationMsiCellEditBox));

        public static readonly DependencyProperty AdditionalTablesAndFieldsProperty = DependencyProperty.Register("AdditionalTablesAndFields", typeof(Collection<System.Collections.Generic.KeyValuePair<string, string>>), typeof(CustomValidationMsiCellEditBox));

        /// <summary>
        /// Of these properties only ShowNullInsteadEmptyString states its default of false; the
        /// other bool properties fall back to false and the reference types to null.
        /// </summary>
        public static readonly DependencyProperty ShowNullInsteadEmptyStringProperty = DependencyProperty.Register("ShowNullInsteadEmptyString", typeof(bool), typeof(CustomValidationMsiCellEditBox), new UIPropertyMetadata(false));

        public static readonly DependencyProperty MainTextProperty = DependencyProperty.Register("MainText", typeof(string), typeof(CustomValidationMsiCellEditBox));

        /// <summary>
        /// Each instance gets its own empty rule collections before the markup loads. The
        /// registered default is null, and OnTextChanged would then skip that list.
        /// </summary>
        public CustomValidationMsiCellEditBox()
        {
            WarningValidationRules = new Collection<ValidationRule>();
            ErrorValidationRules = new Collection<ValidationRule>();
            InitializeComponent();
        }

        public string MainText
        {
            get { return (string)GetValue(MainTextProperty); }
            set
            {
                SetValue(MainTextProperty, value);
            }
        }

        public bool ShowNullInsteadEmptyString
        {
            get { return (bool)GetValue(ShowNullInsteadEmptyStringProperty); }
            set
            {
                SetValue(ShowNullInsteadEmptyStringProperty, value);

            }
        }

        public Collection<System.Collections.Generic.KeyValuePair<string, string>> AdditionalTablesAndFields
        {
            get { return (Collection<System.Collections.Generic.KeyValuePair<string, string>>)GetValue(AdditionalTablesAndFieldsProperty); }
            set
            {
                SetValue(AdditionalTablesAndFieldsProperty, value);

            }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set
            {
                SetValue(IsReadOnlyProperty, value);
            }
        }

        /// <summary>
        /// Set only by OnTextChanged; it holds the first failing warning rule's message, or an
        /// empty string.
        /// </summary>
        public string WarningToolTip
        {
            get { return (string)GetValue(WarningToolTipProperty); }
            private set
            {
                SetValue(WarningToolTipProperty, value);
            }
        }

        /// <summary>
        /// Set only by OnTextChanged, from the ErrorContent of the first failing error rule.
        /// </summary>
        public string ErrorToolTip
        {
            get { return (string)GetValue(ErrorToolTipProperty); }
            private set
            {
                SetValue(ErrorToolTipProperty, value);
            }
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
            private set
            {
                SetValue(HasWarningProperty, value);
            }
        }

        public bool HasError
        {
            get { return (bool)GetValue(HasErrorProperty); }
            private set
            {
                SetValue(HasErrorProperty, value);
            }
        }

        /// <summary>
        /// Rules are consulted in collection order. Replacing the collection takes effect on the
        /// next text change, because nothing re-runs validation when it is set.
        /// </summary>
        public Collection<ValidationRule> WarningValidationRules
        {
            get { return (Collection<ValidationRule>)GetValue(WarningValidationRulesProperty); }
            set
            {
                SetValue(WarningValidationRulesProperty, value);
            }
        }

        public Collection<ValidationRule> ErrorValidationRules
        {
            get { return (Collection<ValidationRule>)GetValue(ErrorValidationRulesProperty); }
            set
            {
                SetValue(ErrorValidationRulesProperty, value);
            }
        }

        /// <summary>
        /// When true, each text change copies the error state to MsiEditBox.IsValid; warnings never
        /// affect it.
        /// </summary>
        public bool DisallowInvalidValue
        {
            get { return (bool)GetValue(DisallowInvalidValueProperty); }
            set
            {
                SetValue(DisallowInvalidValueProperty, value);
            }
        }

        /// <summary>
        /// Rebuilds the validation state from the current text of MsiEditBox, warnings first and
        /// errors second.
        /// </summary>
        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var validationText = MsiEditBox.Text;
            // With ShowNullInsteadEmptyString on, the literal text <null> is validated as an empty
            // string, so the rules see an empty value rather than the placeholder text.
            if (ShowNullInsteadEmptyString && string.Equals(validationText, "<null>"))
                validationText = string.Empty;
            // Both flags and the warning tooltip are cleared on each pass, so a warning that stops
            // failing leaves no flag or message behind.
            HasError = false;
            HasWarning = false;
            WarningToolTip = string.Empty;
            // Select and Where are lazy, so rules are validated in list order and the break stops
            // at the first failure. With rule A valid, B failing with too long and C failing, only
            // A and B run, HasWarning becomes true and the tooltip reads too long.
            if (WarningValidationRules != null)
                foreach (
                    var result in
                        WarningValidationRules.Select(
                            warningValidationRule =>
                            warningValidationRule.Validate(validationText, System.Globalization.CultureInfo.CurrentCulture)).Where(
                                result => !result.IsValid))
                {
                    HasWarning = !result.IsValid;
                    // A failing result with null ErrorContent still raises the flag but leaves an
                    // empty tooltip.
                    WarningToolTip = result.ErrorContent != null ? result.ErrorContent.ToString() : string.Empty;
                    break;
                }
            // Error rules run the same way, after the warnings. The two lists are independent, so
            // one text can carry a warning and an error at once.
            if (ErrorValidationRules != null)
                foreach (
                    var result in
                        ErrorValidationRules.Select(
                            errorValidationRules =>
                            errorValidationRules.Validate(validationText, System.Globalization.CultureInfo.CurrentCulture)).Where(
                                result => !result.IsValid))
                {
                    HasError = !result.IsValid;
                    ErrorToolTip = result.ErrorContent != null ? result.ErrorContent.ToString() : string.Empty;
                    break;
                }
            // When DisallowInvalidValue is false, MsiEditBox.IsValid is left untouched and keeps
            // whatever value it had.
            if (DisallowInvalidValue)
                MsiEditBox.IsValid = !HasError;
        }

    }
}
