/*
 * Three input control kinds, TextBox at 0 through MultiLineTextBox at 2.
 */
namespace Tordadex.MsiEditor.Wpf.Controls
{
    public enum CustomValidationControlType
    {
        TextBox,
        NumericComboBox,
        MultiLineTextBox
    }
}
