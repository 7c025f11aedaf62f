/*
 * Shows a bindable set of inlines in a TextBlock. Whenever the TextBlockInlines dependency
 * property gets a new value, the change callback clears the block's text and adds each inline of
 * the new collection to the block's own Inlines.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Tordadex.MsiEditor.Wpf.Controls
{
    public class AutoCompleteTextBlock : TextBlock
    {
        /// <summary>
        /// Registered with a null default. The callback runs only when the value actually changes,
        /// so assigning the same collection again does not rebuild the inlines.
        /// </summary>
        public static readonly DependencyProperty TextBlockInlinesProperty =
            DependencyProperty.Register("TextBlockInlines", typeof(InlineCollection), typeof(AutoCompleteTextBlock),
                                        new FrameworkPropertyMetadata(null, OnTextBlockInlinesPropertyChanged));

        public AutoCompleteTextBlock()
        {
        }

        public InlineCollection TextBlockInlines
        {
            get { return (InlineCollection)GetValue(TextBlockInlinesProperty); }
            set { SetValue(TextBlockInlinesProperty, value); }
        }

        private static void OnTextBlockInlinesPropertyChanged(DependencyObject source,
                                                              DependencyPropertyChangedEventArgs e)
        {
            AutoCompleteTextBlock txtBlock = source as AutoCompleteTextBlock;
            if (txtBlock != null)
            {
                // clear text first
                (txtBlock).Text = String.Empty;

                // The inlines are copied into an array first, so the loop works on a fixed list.
                Inline[] newValues =
                    txtBlock.TextBlockInlines.ToArray();
                for (int i = 0; i < newValues.Length; i++)
                {
                    txtBlock.Inlines.Add(newValues[i]);
                }
            }
        }
    }
}
