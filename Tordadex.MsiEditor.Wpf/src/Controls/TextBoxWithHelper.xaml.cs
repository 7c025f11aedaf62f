/*
 * Wraps a condition text box with a popup of helper items. Clicking an item's TextBlock inserts
 * its text at the caret with spacing. Pressing Enter, pressing Escape in the popup, or losing
 * keyboard focus writes the text to the bound CustomActionDetailsViewModel. The popup opens on
 * focus or on a click in the text box. It closes on losing focus, on commit, when the main window
 * moves, or when the main window is clicked outside the popup and text box. Writes happen only
 * when ControlText is bound with UpdateSourceTrigger.LostFocus and its data item is that view
 * model.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Tordadex.MsiEditor.Wpf.ViewModels;
using Keyboard = System.Windows.Input.Keyboard;

namespace Tordadex.MsiEditor.Wpf.Controls
{
    public partial class TextBoxWithHelper : UserControl {
        #region Members
        /// <summary>
        /// Plain backing field, not a dependency property, so SelectedItem cannot be a binding
        /// target and raises no change notification.
        /// </summary>
        private CustomAction.SequenceComboBoxItem selectedItem;

        /// <summary>
        /// Wraps ControlTextTextProperty. The commit handlers read this property's binding
        /// expression to reach the view model.
        /// </summary>
        public string ControlText
        {
            get { return (string)GetValue(ControlTextTextProperty); }
            set { SetValue(ControlTextTextProperty, value); }
        }

        public CustomAction.SequenceComboBoxItem SelectedItem
        {
            get { return this.selectedItem; }
            set { this.selectedItem = value; }
        } 
        #endregion

        #region Constructor

        public TextBoxWithHelper()
        {
            this.InitializeComponent();

            // The main-window hooks are attached only when the first entry of the application's
            // window collection is a MainWindowView.
            var window = Application.Current.Windows;
            if (window != null)
            {
                if (window[0] is Views.MainWindowView)
                {
                    (window[0]).PreviewMouseLeftButtonDown += (a, b) =>
                    {
                        // Closes the popup on a click anywhere in the main window outside both the
                        // popup and the text box, but only while the text box holds focus.
                        if (this.ConditionTextBox.IsFocused && !this.HelpPopup.IsMouseOver && !this.ConditionTextBox.IsMouseOver)
                        { 
                            this.HelpPopup.IsOpen = false;
                        }
                    };

                    (window[0]).LocationChanged += (a, b) =>
                    {
                        this.HelpPopup.IsOpen = false;
                    };
                }
            }
        } 
        #endregion

        #region DependencyProperties
        public IEnumerable<CustomAction.SequenceComboBoxItem> ControlItemSource
        {
            get { return (IEnumerable<CustomAction.SequenceComboBoxItem>) GetValue(ControlItemSourceProperty); }
            set { SetValue(ControlItemSourceProperty, value); }
        }

        public static readonly DependencyProperty ControlItemSourceProperty =
                DependencyProperty.Register("ControlItemSource", typeof(IEnumerable<CustomAction.SequenceComboBoxItem>),
                typeof(TextBoxWithHelper));

        /// <summary>
        /// Registered under the name ControlText, which matches the ControlText wrapper rather than
        /// the field name.
        /// </summary>
        public static readonly DependencyProperty ControlTextTextProperty =
           DependencyProperty.Register("ControlText", typeof(string), typeof(TextBoxWithHelper));

        #endregion

        #region Helpers
        private void ConditionTextBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            this.HelpPopup.IsOpen = true;
        }

        private void ConditionTextBox_OnLostFocus(object sender, RoutedEventArgs e)
        {
            this.HelpPopup.IsOpen = false;
        }

        private void ConditionListBox_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Inserts the clicked helper's text at the caret. A space is added before it when the
        /// character left of the caret is not a space, and after it when the character to the right
        /// is not a space. At caret 0 only the trailing space is considered.
        /// </summary>
        private void UIElement_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var txtblock = e.Source as TextBlock;

            if (txtblock == null) return;

            string firstString = "";
            string secondString = "";
            int index = this.ConditionTextBox.CaretIndex;

            if (index == 0)
            {
                // The right-hand character is read only when another character follows it, so with
                // the caret before the last character or at the end, secondString stays empty and
                // counts as not a space. For example, text "A" with caret 0 becomes "X A".
                if (this.ConditionTextBox.CaretIndex + 1 < this.ConditionTextBox.Text.Length)
                {
                    secondString = this.ConditionTextBox.Text.Substring(this.ConditionTextBox.CaretIndex, 1);
                }
                
                if (!secondString.Equals(" "))
                {
                    this.ConditionTextBox.Text = this.ConditionTextBox.Text.Insert(this.ConditionTextBox.CaretIndex, txtblock.Text + " ");
                    this.ConditionTextBox.Select(this.ConditionTextBox.Text.Length, 0);
                    this.ConditionTextBox.Focus();
                }
                else
                {
                    this.ConditionTextBox.Text = this.ConditionTextBox.Text.Insert(this.ConditionTextBox.CaretIndex, txtblock.Text);
                    this.ConditionTextBox.Select(this.ConditionTextBox.Text.Length, 0);
                    this.ConditionTextBox.Focus();
                }
            }
            else
            {
                // For example, text "NOT" with caret 3 gives firstString "T" and an empty
                // secondString, so the last branch inserts " X " and the trim below leaves "NOT
                // X".
                firstString = this.ConditionTextBox.Text.Substring(this.ConditionTextBox.CaretIndex - 1, 1);
                if (this.ConditionTextBox.CaretIndex + 1 < this.ConditionTextBox.Text.Length)
                {
                    secondString = this.ConditionTextBox.Text.Substring(this.ConditionTextBox.CaretIndex, 1);
                }

                if (firstString.Equals(" ") && secondString.Equals(" "))
                {
                    this.ConditionTextBox.Text = this.ConditionTextBox.Text.Insert(this.ConditionTextBox.CaretIndex, txtblock.Text);
                    this.ConditionTextBox.Select(this.ConditionTextBox.Text.Length, 0);
                    this.ConditionTextBox.Focus();
                }
                else if (firstString.Equals(" ") && !secondString.Equals(" "))
                {
                    this.ConditionTextBox.Text = this.ConditionTextBox.Text.Insert(this.ConditionTextBox.CaretIndex, txtblock.Text + " ");
                    this.ConditionTextBox.Select(this.ConditionTextBox.Text.Length, 0);
                    this.ConditionTextBox.Focus();
                }
                else if (!firstString.Equals(" ") && secondString.Equals(" "))
                {
                    this.ConditionTextBox.Text = this.ConditionTextBox.Text.Insert(this.ConditionTextBox.CaretIndex, " " + txtblock.Text);
                    this.ConditionTextBox.Select(this.ConditionTextBox.Text.Length, 0);
                    this.ConditionTextBox.Focus();
                }
                else
                {
                    this.ConditionTextBox.Text = this.ConditionTextBox.Text.Insert(this.ConditionTextBox.CaretIndex, " " + txtblock.Text + " ");
                    this.ConditionTextBox.Select(this.ConditionTextBox.Text.Length, 0);
                    this.ConditionTextBox.Focus();
                }
            }

            // With an empty array, TrimEnd removes trailing whitespace, which drops a space added
            // after text inserted at the end. The caret then moves to the end.
            this.ConditionTextBox.Text = this.ConditionTextBox.Text.TrimEnd(new char[0]);
            this.ConditionTextBox.CaretIndex = this.ConditionTextBox.Text.Length;
        }

        private void ConditionTextBox_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (HelpPopup.IsOpen)
                return;

            this.HelpPopup.IsOpen = true;
        }

        /// <summary>
        /// Escape in the popup clears keyboard focus. Then, for a LostFocus-triggered ControlText
        /// binding on a CustomActionDetailsViewModel, it writes the text box content straight to
        /// SequenceCondition and closes the popup; in other cases the popup is not closed here.
        /// </summary>
        private void HelpPopup_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Keyboard.ClearFocus();
                var binding = GetBindingExpression(ControlTextTextProperty);
                if (binding != null && binding.ParentBinding.UpdateSourceTrigger == UpdateSourceTrigger.LostFocus)
                {
                    if (binding.DataItem is CustomActionDetailsViewModel)
                    {
                        ((CustomActionDetailsViewModel)binding.DataItem).SequenceCondition = this.ConditionTextBox.Text;
                        this.HelpPopup.IsOpen = false;
                    }
                }
            }
        }

        /// <summary>
        /// Enter commits the same way as Escape in the popup: it clears focus, writes the text to
        /// SequenceCondition when the binding and data item match, and closes the popup.
        /// </summary>
        private void ConditionTextBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Keyboard.ClearFocus();
                var binding = GetBindingExpression(ControlTextTextProperty);
                if (binding != null && binding.ParentBinding.UpdateSourceTrigger == UpdateSourceTrigger.LostFocus)
                {
                    if (binding.DataItem is CustomActionDetailsViewModel)
                    {
                        ((CustomActionDetailsViewModel)binding.DataItem).SequenceCondition = this.ConditionTextBox.Text;
                        this.HelpPopup.IsOpen = false;
                    }
                }
            }
        }

        private void TextBoxWithHelper_OnPreviewLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            
        }

        /// <summary>
        /// Shared write path for leaving the control. The checks mean the view model is written
        /// only for a LostFocus-triggered binding whose data item is a
        /// CustomActionDetailsViewModel.
        /// </summary>
        private void TextBoxWithHelper_OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var binding = GetBindingExpression(ControlTextTextProperty);
            if (binding != null && binding.ParentBinding.UpdateSourceTrigger == UpdateSourceTrigger.LostFocus)
            {
                if (binding.DataItem is CustomActionDetailsViewModel)
                {
                    ((CustomActionDetailsViewModel)binding.DataItem).SequenceCondition = this.ConditionTextBox.Text;
                    this.HelpPopup.IsOpen = false;
                }
            }
        }

        private void TextBoxWithHelper_OnIsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            
        }

        #endregion
    }
}
