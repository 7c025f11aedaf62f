/*
 * Turns an OperationType value into a small icon, loading a PNG from the MSIEditor assembly's
 * Resources/Images folder through a relative pack URI. The operation kinds are tested one after
 * another, and a new BitmapImage is created on every call. Any other kind yields null, so the
 * bound image stays empty. The conversion works one way only.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Tordadex.MsiEditor.UndoRedo;

namespace Tordadex.MsiEditor.Wpf.Converters
{
    public class MsgTypeToIcon : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This is an unboxing cast, so a null or non-OperationType value throws here instead
            // of returning null.
            var type = (OperationType) value;
            if (type == OperationType.AddRow)
            {
                return new BitmapImage(new Uri(@"/MSIEditor;component/Resources/Images/add.png", UriKind.Relative));
            }
            if (type == OperationType.EditCell)
            {
                return new BitmapImage(new Uri(@"/MSIEditor;component/Resources/Images/edit1.png", UriKind.Relative));
            }
            if (type == OperationType.EditStream)
            {
                return new BitmapImage(new Uri(@"/MSIEditor;component/Resources/Images/cut.png", UriKind.Relative));
            }
            if (type == OperationType.RemoveRow)
            {
                return new BitmapImage(new Uri(@"/MSIEditor;component/Resources/Images/del.png", UriKind.Relative));
            }
            // ReplaceMsiFile uses the same del.png icon as RemoveRow.
            if (type == OperationType.ReplaceMsiFile)
            {
                return new BitmapImage(new Uri(@"/MSIEditor;component/Resources/Images/del.png", UriKind.Relative));
            }
            if (type == OperationType.AddRows)
            {
                return new BitmapImage(new Uri(@"/MSIEditor;component/Resources/Images/addrows.png", UriKind.Relative));
            }
            if (type == OperationType.AddTable)
            {
                return new BitmapImage(new Uri(@"/MSIEditor;component/Resources/Images/addtable.png", UriKind.Relative));
            }
            if (type == OperationType.TransformOperation)
            {
                return new BitmapImage(new Uri(@"/MSIEditor;component/Resources/Images/transform.png", UriKind.Relative));
            }
            // Reached for operation kinds that have no mapped icon.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Icons cannot be mapped back to operation kinds, so two-way bindings are rejected.
            throw new NotSupportedException();
        }
        #endregion
    }
}
