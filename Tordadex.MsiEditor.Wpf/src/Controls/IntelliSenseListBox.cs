/*
 * List box that shows suggestions for InteliSenseTextBox, rebuilding Items on each call rather
 * than binding them. AutoSuggestionList holds the full set of lookup items, and
 * ShowAutoSuggestionList puts all of them into Items. TextBoxTextChanged keeps only the items
 * whose Text starts with the typed text, ignoring case. Each kept item is wrapped in an
 * AutoCompleteEntry whose TextBlock colors the matched prefix.
 */
using Tordadex.MsiEditor.Lookup;
using System;
using System.Collections.ObjectModel;

using System.Windows.Controls;

namespace Tordadex.MsiEditor.Wpf.Controls
{
    public class IntelliSenseListBox : ListBox
    {
        private ObservableCollection<SpecialLookupCollectionItem> autoSuggestionList = new ObservableCollection<SpecialLookupCollectionItem>();
        public ObservableCollection<SpecialLookupCollectionItem> AutoSuggestionList
        {
            get { return autoSuggestionList; }
            // Accepts null, which both fill methods check before use.
            set
            {
                autoSuggestionList = value;
            }
        }

        public IntelliSenseListBox()
        {
            // Turned off so that keystrokes in the list do not move the selection to an item by
            // its leading text.
            IsTextSearchEnabled = false;
        }

        public void TextBoxTextChanged(String text)
        {
            Items.Clear();

            if (autoSuggestionList == null)
            {
                return;
            }

            if (!String.IsNullOrEmpty(text))
            {
                foreach (var item in autoSuggestionList)
                {
                    var itemText = item.Text;
                    if (itemText.StartsWith(text, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // The highlighted prefix is cut from the item, keeping the item's own
                        // casing. Example: typed "pro" and item "ProductName" give "Pro"
                        // highlighted and "ductName" plain.
                        String normalPart = itemText.Substring(text.Length);
                        String highlightedPart = itemText.Substring(0, text.Length);
                        AutoCompleteEntry entry = new AutoCompleteEntry(itemText, normalPart, highlightedPart, item.InfoField);
                        Items.Add(entry);
                    }
                }
            }

            // When the text is empty or matches nothing, the full unfiltered list is shown instead
            // of an empty one.
            if (autoSuggestionList.Count > 0 && !HasItems)
            {
                foreach (var item in autoSuggestionList)
                {
                    Items.Add(item);
                }
            }
        }

        public void ShowAutoSuggestionList()
        {
            Items.Clear();

            if (autoSuggestionList == null)
            {
                return;
            }

            foreach (var item in autoSuggestionList)
            {
                Items.Add(item);
            }
        }
    }

    public class AutoCompleteEntry
    {
        private TextBlock tbEntry;
        private String text;
        private string infoField;

        public String Text
        {
            get { return text; }
        }

        public String InfoField
        {
            get { return infoField; }
        }

        public TextBlock TbEntry
        {
            get { return tbEntry; }
        }

        public AutoCompleteEntry(String text, String normalPart, String highlightedPart, string infoField)
        {
            this.text = text;
            this.infoField = infoField;
            tbEntry = new TextBlock();
            // The matched prefix is drawn in RoyalBlue, followed by the rest in the default color.
            tbEntry.Inlines.Add(new System.Windows.Documents.Run()
            {
                Text = highlightedPart,
                Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.RoyalBlue)
            });
            tbEntry.Inlines.Add(new System.Windows.Documents.Run() { Text = normalPart });
        }

        /// <summary>
        /// Returning the full text means an entry formatted through SelectedValue inserts the whole
        /// name.
        /// </summary>
        public override String ToString()
        {
            return Text;
        }
    }
}
