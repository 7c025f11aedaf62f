/*
 * Adds a custom action cell edit box that commits its KeysValues binding when focus leaves, and a
 * small item that pairs a message with a CustomActionErrorType.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Tordadex.MsiEditor.Wpf.Controls
{
    public class CusomActionValidationEditBox : CustomValidationMsiCellEditBox
    {
        public CusomActionValidationEditBox()
        {
            InitializeComponent();
            LostFocus += OnCAEditBoxLostfocus;
        }

        public void OnCAEditBoxLostfocus(object sende, RoutedEventArgs e)
        {
            // Only a KeysValues binding set to UpdateSourceTrigger.LostFocus is pushed to its
            // source; other triggers and an unbound property are left alone.
            BindingExpression bindingExpression = GetBindingExpression(KeysValuesProperty);
            if (bindingExpression != null && bindingExpression.ParentBinding.UpdateSourceTrigger == UpdateSourceTrigger.LostFocus)
                bindingExpression.UpdateSource();
        }

    }

    public class CustomActionErrorsItem
    {
        public CustomActionErrorsItem(string massage, CustomActionErrorType errorType)
        {
            Massage = massage;
            ErrorType = errorType;
        }

        public string Massage { get; set; }
        public CustomActionErrorType ErrorType { get; set; }
    }
}
