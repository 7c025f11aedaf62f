/*
 * Attached boolean property that, when set to true on a Window, hooks the window's DragOver event
 * so the drag cursor offers Copy only for file drops. The change callback ignores any element that
 * is not a Window. The drag handler acts only when the drag source allows Copy, and otherwise
 * leaves the effects and Handled untouched.
 */
using System.Windows;

namespace Tordadex.MsiEditor.Wpf.Controls
{
    public class DragMouseIconClass
    {
      
        /// <summary>
        /// Defaults to false, so a window gets no DragOver handling until the property is set to
        /// true.
        /// </summary>
        public static readonly DependencyProperty DragMouseIconProperty =
        DependencyProperty.RegisterAttached("DragMouseIcon", typeof(bool), typeof(DragMouseIconClass), new UIPropertyMetadata(false, OnDragMouseIconChanged));

      


        public static bool GetDragMouseIcon(DependencyObject dependencyObject)
        {
            return (bool)dependencyObject.GetValue(DragMouseIconProperty);
        }

        public static void SetDragMouseIcon(DependencyObject dependencyObject, bool value)
        {
            dependencyObject.SetValue(DragMouseIconProperty, value);
        }

        private static void OnDragMouseIconChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var window = dependencyObject as Window;

            if (window != null)
            {
                bool isDragMouseIconEnabled = (bool)e.NewValue;
                DragEventHandler handler = (sender, args) => DragMouseIcon(args);

                if (isDragMouseIconEnabled)
                {
                    window.DragOver += handler;
                }
                else
                {
                    window.DragOver -= handler;
                }
            }
        }

        private static void DragMouseIcon(DragEventArgs e)
        {
            // Within this branch, file data gets Copy and anything else gets None. Marking the
            // event handled keeps later handlers on the route from changing the chosen effect.
            if ((e.AllowedEffects & DragDropEffects.Copy) == DragDropEffects.Copy)
            {
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                {
                    e.Effects = DragDropEffects.Copy;
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                }
                e.Handled = true;
            }
        }
    }
}
