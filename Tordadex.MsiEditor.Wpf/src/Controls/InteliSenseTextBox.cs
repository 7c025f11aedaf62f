/*
 * Code-behind for a text box that suggests key names inside a formatted value. Typing and
 * selection changes keep two fields: currentKey, the raw key begun by the last '[', and
 * resolvedKey, the same text with '[' and any %, ~, #, $ or ! prefix removed. These drive a query
 * to CurrentTable's lookup helper, and the popup list is filtered by resolvedKey. Up and Down move
 * the list selection, and a picked entry is written back as the name plus ']'.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Linq;
using Tordadex.MsiEditor.Wpf.Helpers;
using Tordadex.MsiEditor.Wpf.ViewModels;

namespace Tordadex.MsiEditor.Wpf.Controls
{
    public partial class InteliSenseTextBox
    {
        /// <summary>
        /// Source of suggestions. Its Msi.LookupHelper is queried only when the table is set, the
        /// helper exists and IsLoaded is true.
        /// </summary>
        public static readonly DependencyProperty CurrentTableProperty =
            DependencyProperty.Register("CurrentTable", typeof(MsiTable), typeof(InteliSenseTextBox));

        /// <summary>
        /// Pushed to its binding source explicitly on lost keyboard focus when that binding uses
        /// UpdateSourceTrigger.LostFocus.
        /// </summary>
        public static readonly DependencyProperty MainTextProperty =
            DependencyProperty.Register("MainText", typeof(string), typeof(InteliSenseTextBox));


        /// <summary>
        /// Set by IntelliSenceTextChanged: true while the inner text box shows more than one line.
        /// </summary>
        public static readonly DependencyProperty IsImageVisibleProperty =
            DependencyProperty.Register("IsVisibleImage", typeof (bool), typeof (InteliSenseTextBox));

        #region Fields
        /// <summary>
        /// Raw key under edit. It is emptied when '[' is typed, grows by each further non-space
        /// character, and is emptied again once it ends with ']'.
        /// </summary>
        private string currentKey = "";
        /// <summary>
        /// currentKey passed through ResolveKey. It filters the list and gives the number of
        /// characters a chosen entry replaces.
        /// </summary>
        private string resolvedKey = "";

        //wait for lost focus during enter pressing at popup
        private bool isEnterInPopUp;

        /// <summary>
        /// Caret position to restore after a mouse or Enter pick has rewritten the text.
        /// </summary>
        private int lastCaretIndex;
        /// <summary>
        /// Set by Up and Down. While it is true, text changes are not fed into currentKey and a
        /// list selection takes the keyboard branch; it is reset after that branch writes the
        /// entry.
        /// </summary>
        private bool isKeyBoardNavigation;
        /// <summary>
        /// Text as of the previous TextChanged. Deletion offsets are measured against it because
        /// the current text no longer holds the removed characters.
        /// </summary>
        private string lastModifiedText;
        #endregion
        public InteliSenseTextBox()
        {
            InitializeComponent();
            IntelliSenceText.ApplyTemplate();
        }

        #region DependencyProperties

        public string MainText
        {
            get { return (string)GetValue(MainTextProperty); }
            set
            {
                SetValue(MainTextProperty, value);               

            }
        }

        public bool IsVisibleImage
        {
            get { return (bool)GetValue(IsImageVisibleProperty); }
            set { SetValue(IsImageVisibleProperty, value); }
        }

        public MsiTable CurrentTable
        {
            get { return (MsiTable)GetValue(CurrentTableProperty); }
            set { SetValue(CurrentTableProperty, value); }
        }

        #endregion

        /// <summary>
        /// Updates the key state from each TextChange, then refreshes the suggestion list and the
        /// popup from that state.
        /// </summary>
        private void IntelliSenceTextChanged(object sender, TextChangedEventArgs e)
        {
            if (IntelliSenceText.LineCount > 1)
            {
                IsVisibleImage = true;
            }
            else
            {
                IsVisibleImage = false;
            }


            // During keyboard navigation the changes come from writing the chosen entry, so they
            // must not be tracked as typing.
            if (!isKeyBoardNavigation)
            {
                string textBoxText = IntelliSenceText.Text;

                foreach (TextChange change in e.Changes)
                {
                    // A single-character removal is handled here; longer removals are handled by
                    // the general removal step below.
                    if (change.RemovedLength == 1)
                    {
                        // Position of the deletion inside the key. Example: the previous text is
                        // "a [Pro" with key "[Pro" found at 2; removing 'r' at offset 4 gives key
                        // offset 2, so the key becomes "[Po".
                        var offset = GetOffsetFromKey(IntelliSenceText.CaretIndex, change.Offset);
                        if (currentKey.Length - 1 >= 0 && offset >= 0 && offset < currentKey.Length)
                        {
                            currentKey = currentKey.Remove(offset, change.RemovedLength);
                        }
                        resolvedKey = ResolveKey(currentKey);
                    }

                    else if (change.RemovedLength > 0)
                    {
                        var offset = GetOffsetFromKey(IntelliSenceText.CaretIndex, change.Offset);
                        // Only a removal lying wholly inside the key changes it. A negative offset
                        // means the deletion was before the key.
                        if (offset + change.RemovedLength <= currentKey.Length && offset >= 0)
                        {
                            currentKey = currentKey.Remove(offset, change.RemovedLength);
                            resolvedKey = ResolveKey(currentKey);
                        }
                    }

                    // Only single-character insertions are tracked, so pasting several characters
                    // leaves the key unchanged.
                    if (change.AddedLength == 1)
                    {
                        var changeOffset = change.Offset;
                        if (textBoxText[changeOffset] != ' ')
                        {
                            // An opening bracket starts a new key and discards the previous one.
                            if (textBoxText[changeOffset] == '[')
                            {
                                currentKey = "";
                            }

                            currentKey += textBoxText[changeOffset];
                            resolvedKey = ResolveKey(currentKey);
                        }


                        // A closing bracket finishes the key, so both fields reset. Example: after
                        // typing "[Foo]", both are empty.
                        if (currentKey != "" && currentKey.Last() == ']')
                        {
                            currentKey = "";
                            resolvedKey = "";
                        }
                    }
                }

                // The helper receives the raw currentKey with its prefix, while the list is
                // filtered by resolvedKey.
                if (CurrentTable != null && CurrentTable.Msi.LookupHelper != null
                    && CurrentTable.Msi.LookupHelper.IsLoaded)
                {
                    var suggestions = CurrentTable.Msi.LookupHelper.OnFormattedValueChanged(currentKey);

                    if (suggestions != null)
                    {
                        IntelliSenseList.AutoSuggestionList = suggestions;

                        // The popup opens only while the caret lies within the key's span.
                        // Otherwise the list is emptied and the popup is left as it is.
                        if (suggestions != null && CaretIsInScope(IntelliSenceText.CaretIndex))
                        {
                            IntelliSensePopup.IsOpen = true;

                            // An empty resolvedKey, as after "[" or "[$", shows every suggestion
                            // unfiltered.
                            if (string.IsNullOrEmpty(resolvedKey))
                            {
                                IntelliSenseList.ShowAutoSuggestionList();
                            }
                            else
                            {
                                IntelliSenseList.TextBoxTextChanged(resolvedKey);
                            }
                        }
                        else
                        {
                            IntelliSenseList.Items.Clear();
                        }
                    }
                }
            }
            // Stored after every change, including during keyboard navigation, so the next offset
            // is measured against current text.
            lastModifiedText = IntelliSenceText.Text;
        }

        private void IntelliSenceListSelectionChanged(
            object sender, SelectionChangedEventArgs e)
        {
            var intelliList = sender as IntelliSenseListBox;
            if (intelliList == null)
            {
                return;
            }


            if (intelliList.SelectedValue != null && !isKeyBoardNavigation)
            {
                // With no selection, the typed name ends at the caret; it is removed and replaced
                // by the entry plus ']'. Example: text "[$Pro", caret 5, resolvedKey "Pro" and
                // entry ProductName give "[$ProductName]" with the caret at 14.
                if (string.IsNullOrEmpty(IntelliSenceText.SelectedText))
                {
                    var index = IntelliSenceText.CaretIndex;
                    var newKey = string.Format("{0}]", intelliList.SelectedValue);

                    var startIndex = index - resolvedKey.Length;
                    // If resolvedKey is longer than the caret position, nothing is removed and the
                    // entry is inserted at the caret.
                    if (startIndex >= 0)
                    {
                        index -= resolvedKey.Length;
                        IntelliSenceText.Text = IntelliSenceText.Text.Remove(startIndex, resolvedKey.Length);
                    }

                    IntelliSenceText.Text = IntelliSenceText.Text.Insert(index, newKey);
                    currentKey = "";
                    lastCaretIndex = index + newKey.Length;
                }
                else if (!string.IsNullOrEmpty(IntelliSenceText.SelectedText))
                {
                    var newKey = intelliList.SelectedValue.ToString();
                    // A selected range is replaced by the bare name without ']', and the caret
                    // goes one past the name's end.
                    lastCaretIndex = IntelliSenceText.SelectionStart + newKey.Length + 1;
                    // Only the selected range is replaced.
                    IntelliSenceText.Text = IntelliSenceText.Text
                        .Remove(IntelliSenceText.SelectionStart, IntelliSenceText.SelectionLength)
                        .Insert(IntelliSenceText.SelectionStart, newKey);
                }

                IntelliSenceText.CaretIndex = lastCaretIndex;
                IntelliSenceText.Focus();
                var popup = (this).FindFirstChild<Popup>();
                if (popup != null && popup.IsOpen)
                {
                    // The flag is set before closing the popup so IntelliSenceTextLostFocus
                    // returns early.
                    isEnterInPopUp = true;
                    popup.IsOpen = false;
                }
            }
            else if (intelliList.SelectedValue != null && isKeyBoardNavigation)
            {
                var index = IntelliSenceText.CaretIndex;
                // The key's end is recomputed from the key's position in the text rather than
                // taken from the caret. For key "[Pro" at 2, this gives 2 + 1 + 3 = 6.
                var current = GetNearestIndexOfKey(index) + 1;
                var currentIndex = currentKey.Length == 0 ? current : current + currentKey.Length - 1;
                if (index != currentIndex)
                {
                    index = currentIndex;
                }

                var newKey = string.Format("{0}]", intelliList.SelectedValue);

                var startIndex = index - resolvedKey.Length;
                if (startIndex >= 0)
                {
                    index -= resolvedKey.Length;
                    IntelliSenceText.Text = IntelliSenceText.Text.Remove(startIndex, resolvedKey.Length);
                }


                // The first pick appends the entry to currentKey and later picks swap it, so each
                // arrow press replaces the previous entry. Example: "[Pro" plus ProductName gives
                // currentKey "[ProductName]" and resolvedKey "ProductName]", whose 12 characters
                // the next pick removes.
                if (!currentKey.Contains(resolvedKey) || string.IsNullOrEmpty(resolvedKey))
                {
                    currentKey += newKey;
                }
                else
                {
                    currentKey = currentKey.Replace(resolvedKey, newKey);
                }


                resolvedKey = newKey;

                IntelliSenceText.Text = IntelliSenceText.Text.Insert(index, newKey);
                // The caret is left just before the closing ']'.
                IntelliSenceText.CaretIndex = index + newKey.Length - 1;
                isKeyBoardNavigation = false;
                IntelliSenceText.Focus();
                var popup = (this).FindFirstChild<Popup>();
                if (popup != null && popup.IsOpen)
                {
                    isEnterInPopUp = true;
                    popup.IsOpen = false;
                }
            }
        }

        /// <summary>
        /// Treats a selection as a key. The selected text is widened one character to the left to
        /// take in a prefix symbol, and '[' is added in front if it is missing. Example: selecting
        /// "Foo" in "[$Foo" gives "[$Foo" and resolvedKey "Foo".
        /// </summary>
        private void IntelliSenceTextSelectionChanged(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(IntelliSenceText.SelectedText))
            {
                return;
            }

            if (!isKeyBoardNavigation)
            {
                var startIndex = IntelliSenceText.SelectionStart - 1;
                var count = IntelliSenceText.SelectedText.Length > 0 ? IntelliSenceText.SelectedText.Length + 1 : 0;
                var selectedText = "";
                // A selection starting at index 0, or one leaving fewer than two characters
                // unselected, yields an empty key.
                if (startIndex >= 0 && count < IntelliSenceText.Text.Length)
                {
                    selectedText = IntelliSenceText.Text.Substring(startIndex, count);
                }

                string[] formattedKey = new string[]
                    {
                        "%", "~", "#", "$", "!"
                    };
                foreach (var key in formattedKey)
                {
                    if (selectedText.Contains(key) && !selectedText.Contains("["))
                    {
                        selectedText = selectedText.Insert(0, "[");
                    }
                }
                currentKey = selectedText;

                if (CurrentTable != null && CurrentTable.Msi.LookupHelper != null
                    && CurrentTable.Msi.LookupHelper.IsLoaded)
                {

                    var suggestions = CurrentTable.Msi.LookupHelper.OnFormattedValueChanged(currentKey);

                    resolvedKey = ResolveKey(currentKey);

                    if (suggestions != null)
                    {
                        IntelliSenseList.AutoSuggestionList = suggestions;

                        if (suggestions != null && CaretIsInScope(IntelliSenceText.CaretIndex))
                        {
                            IntelliSensePopup.IsOpen = true;

                            if (string.IsNullOrEmpty(resolvedKey))
                            {
                                IntelliSenseList.ShowAutoSuggestionList();
                                return;
                            }

                            IntelliSenseList.TextBoxTextChanged(resolvedKey);

                        }
                        else
                        {
                            IntelliSenseList.Items.Clear();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enter with the popup open sets isEnterInPopUp so the next lost focus leaves the popup
        /// alone. Left and Right check whether the caret stays inside the key.
        /// </summary>
        private void IntelliSenceTextKeyDown(object sender, KeyEventArgs e)
        {
            var key = e.Key.ToString();
            if (key == "Return")
            {
                var popup = (this).FindFirstChild<Popup>();
                if (popup != null && popup.IsOpen)
                {
                    isEnterInPopUp = true;
                }
            }

            if (key == "Down")
            {
                isKeyBoardNavigation = true;


                // Down wraps from the last item, or from no selection, to the first. Example: with
                // 3 items, index 2 becomes 0.
                if (IntelliSenseList.SelectedIndex >= 0 &&
                    IntelliSenseList.SelectedIndex < IntelliSenseList.Items.Count - 1)
                {
                    IntelliSenseList.SelectedIndex += 1;
                }
                else if (IntelliSenseList.SelectedIndex == -1 ||
                         IntelliSenseList.SelectedIndex == IntelliSenseList.Items.Count - 1)
                {
                    IntelliSenseList.SelectedIndex = 0;
                }
                IntelliSenseList.ScrollIntoView(IntelliSenseList.SelectedItem);
            }
            else if (key == "Up")
            {
                isKeyBoardNavigation = true;
                // Up wraps from the first item, or from no selection, to the last. Example: with 3
                // items, index 0 becomes 2.
                if (IntelliSenseList.SelectedIndex > 0)
                {
                    IntelliSenseList.SelectedIndex -= 1;
                }
                else if (IntelliSenseList.SelectedIndex == -1 ||
                         IntelliSenseList.SelectedIndex == 0)
                {
                    IntelliSenseList.SelectedIndex = IntelliSenseList.Items.Count - 1;
                }
                IntelliSenseList.ScrollIntoView(IntelliSenseList.SelectedItem);
            }
            else if (key == "Left")
            {
                // The position one to the left is tested. Leaving the key empties the list, and
                // coming back to an empty list refills it from resolvedKey.
                if (!CaretIsInScope(IntelliSenceText.CaretIndex - 1))
                {
                    IntelliSenseList.Items.Clear();
                }
                else
                {
                    if (IntelliSenseList.Items.Count == 0)
                    {
                        IntelliSenseList.TextBoxTextChanged(resolvedKey);
                    }
                }
            }
            else if (key == "Right")
            {
                if (!CaretIsInScope(IntelliSenceText.CaretIndex + 1))
                {
                    IntelliSenseList.Items.Clear();
                }
                else
                {
                    if (IntelliSenseList.Items.Count == 0)
                    {
                        IntelliSenseList.TextBoxTextChanged(resolvedKey);
                    }
                }
            }
        }

        /// <summary>
        /// After a click, the list is emptied if the caret is outside the key, or refilled from
        /// resolvedKey if the caret is inside and the list is empty.
        /// </summary>
        private void IntelliSenceTextMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!CaretIsInScope(IntelliSenceText.CaretIndex))
            {
                if (IntelliSenseList != null)
                {
                    IntelliSenseList.Items.Clear();
                }
            }
            else
            {
                if (IntelliSenseList != null)
                {
                    if (IntelliSenseList.Items.Count == 0)
                    {
                        IntelliSenseList.TextBoxTextChanged(resolvedKey);
                    }
                }
            }
        }


        /// <summary>
        /// Order matters: the two-character prefixes are removed before the lone '[', otherwise
        /// "[$Comp" would keep "$". Every occurrence anywhere in the key is removed, so "[$Comp"
        /// gives "Comp".
        /// </summary>
        private string ResolveKey(string key)
        {
            string[] formattedKey = new string[]
                    {
                        "[%", "[~", "[#", "[$", "[!", "["
                    };

            return formattedKey.Aggregate(key, (current, formattedKey1) => current.Replace(formattedKey1, ""));
        }

        /// <summary>
        /// The span runs from one past the key's start to the start plus the key's length; key
        /// "[Pro" at 2 gives 3 to 6. An empty key gives 1 to 0, so no caret is ever in scope.
        /// </summary>
        private bool CaretIsInScope(int caretIndex)
        {
            //there is 1 symbol before name - ["
            var name1 = GetNearestIndexOfKey(caretIndex) + 1;

            if (caretIndex < name1 || caretIndex > name1 + currentKey.Length - 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Finds literal occurrences of currentKey, with Regex.Escape keeping '[' or '$' from
        /// acting as pattern syntax. Returns the start of the match picked by comparing each
        /// match's distance from caretIndex, or 0 when the key is empty or absent.
        /// </summary>
        private int GetNearestIndexOfKey(int caretIndex)
        {
            if (string.IsNullOrEmpty(currentKey))
            {
                return 0;
            }

            int temp = int.MaxValue;
            int result = 0;
            var pattern = Regex.Escape(currentKey);
            var rRegex = new Regex(pattern);
            var matches = rRegex.Matches(IntelliSenceText.Text).Cast<Match>().Select(match => match.Index).ToList();

            foreach (var index in matches)
            {
                var difference = caretIndex - index;
                if (difference < 0)
                {
                    difference *= -1;
                }

                if (difference < temp)
                {
                    temp = caretIndex - index;
                    result = index;
                }
            }
            return result;
        }

        /// <summary>
        /// Same search over a given text. GetOffsetFromKey passes the text from before the current
        /// change.
        /// </summary>
        private int GetNearestIndexOfKey(int caretIndex, string text)
        {
            if (string.IsNullOrEmpty(currentKey))
            {
                return 0;
            }

            int temp = int.MaxValue;
            int result = 0;
            var pattern = Regex.Escape(currentKey);
            var rRegex = new Regex(pattern);
            var matches = rRegex.Matches(text).Cast<Match>().Select(match => match.Index).ToList();

            foreach (var index in matches)
            {
                var difference = caretIndex - index;
                if (difference < 0)
                {
                    difference *= -1;
                }

                if (difference < temp)
                {
                    temp = caretIndex - index;
                    result = index;
                }
            }
            return result;
        }

        /// <summary>
        /// Negative when the change lies before the key's start; the removal checks in
        /// IntelliSenceTextChanged then leave the key alone.
        /// </summary>
        private int GetOffsetFromKey(int caretIndex, int changeOffset)
        {
            var nearestValueOfIndex = GetNearestIndexOfKey(caretIndex, lastModifiedText);

            return changeOffset - nearestValueOfIndex;
        }

        /// <summary>
        /// With a NewRowViewModel context, the event is marked handled. After a pick or Enter, the
        /// popup is left alone; otherwise an open popup is closed.
        /// </summary>
        private void IntelliSenceTextLostFocus(object sender, RoutedEventArgs e)
        {
            if (DataContext is NewRowViewModel)
            {
                e.Handled = true;
            }


            if (isEnterInPopUp)
            {
                return;
            }

            var popup = (this).FindFirstChild<Popup>();
            if (popup != null && popup.IsOpen)
            {

                popup.IsOpen = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Pushes MainText to its source only for a LostFocus binding, since other triggers update
        /// on their own. An open popup is then closed with isEnterInPopUp set.
        /// </summary>
        private void InteliSenseTextBox_OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var expression = GetBindingExpression(MainTextProperty);
            if (expression != null && expression.ParentBinding.UpdateSourceTrigger == UpdateSourceTrigger.LostFocus)
            {

                expression.UpdateSource();
                var popup = (this).FindFirstChild<Popup>();
                if (popup != null && popup.IsOpen)
                {
                    isEnterInPopUp = true;
                    popup.IsOpen = false;
                }

            }
        }
    }
}
