/*
 * A text box tied to one cell of an MSI table, named by TableName, the row key KeysValues and the
 * column FieldName, that shows the cell's text and writes edits back. Setting those properties or
 * Msi re-reads the cell, and setting TableName or Msi subscribes to MsiChanged so that reloads and
 * edits to the same row refresh the box. On losing keyboard focus, the text is saved through
 * Helper.SetCellText to the main field and to each table and field pair in
 * AdditionalTablesAndFields, all keyed by the same KeysValues and passing AddRemoveRow. With
 * ShowNullInsteadEmptyString set, an empty value is shown as "<null>", and the marker is cleared
 * on focus and saved as empty. Pressing Return and calling UpdateText both lead to the save path.
 */
namespace Tordadex.MsiEditor.Wpf.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Tordadex.MsiEditor.Wpf.Helpers;

    /// <summary>
    /// MsiCellEditBox dependency property class (edit box inside cell).
    /// </summary>
    public class MsiCellEditBox : TextBox
    {
        /// <summary>
        /// Registered as "FieldName", and KeysProperty as "KeysValues". The registered names, not
        /// the field names, are what PropertyChangedCallback compares and what bindings use.
        /// </summary>
        public static readonly DependencyProperty FieldProperty = DependencyProperty.Register("FieldName",
                                                                                     typeof(string),
                                                                                     typeof(MsiCellEditBox),
                                                                                     new PropertyMetadata(
                                                                                         PropertyChangedCallback));

        public static readonly DependencyProperty TableNameProperty = DependencyProperty.Register("TableName",
                                                                                         typeof(string),
                                                                                         typeof(MsiCellEditBox),
                                                                                         new PropertyMetadata(
                                                                                             PropertyChangedCallback));

        public static readonly DependencyProperty KeysProperty = DependencyProperty.Register("KeysValues",
                                                                                    typeof(string),
                                                                                    typeof(MsiCellEditBox),
                                                                                    new PropertyMetadata(
                                                                                        PropertyChangedCallback));

        /// <summary>
        /// Has no change callback. Each pair's Key is a table name and its Value a field name, and
        /// each is written on focus loss with this box's KeysValues.
        /// </summary>
        public static readonly DependencyProperty AdditionalTablesAndFieldsProperty =
            DependencyProperty.Register("AdditionalTablesAndFields",
                                        typeof(Collection<KeyValuePair<string, string>>), typeof(MsiCellEditBox));

        public static readonly DependencyProperty MsiProperty = DependencyProperty.Register("Msi",
                                                                                   typeof(Msi),
                                                                                   typeof(MsiCellEditBox),
                                                                                   new PropertyMetadata(null,
                                                                                                        PropertyChangedCallback));

        /// <summary>
        /// Passed as the last argument of every Helper.SetCellText call made on focus loss.
        /// </summary>
        public static readonly DependencyProperty AddRemoveRowProperty = DependencyProperty.Register("AddRemoveRow",
                                                                                            typeof(bool),
                                                                                            typeof(MsiCellEditBox));

        /// <summary>
        /// Defaults to false. When true, an empty cell shows NullString, and the marker is turned
        /// back into an empty string before saving.
        /// </summary>
        public static readonly DependencyProperty ShowNullInsteadEmptyStringProperty = DependencyProperty.Register("ShowNullInsteadEmptyString",
            typeof(bool),typeof(MsiCellEditBox), 
            new UIPropertyMetadata(false));
        
        /// <summary>
        /// With ShowNullInsteadEmptyString on, text equal to exactly this marker is saved as an
        /// empty string.
        /// </summary>
        protected const string NullString = "<null>";

        public MsiCellEditBox()
        {
            this.IsValid = true;
            this.IsUndoEnabled = false;

            // The padding style is applied only if the dictionary is found and holds the key;
            // otherwise the box keeps its default style.
            var resourceDictionary = this.TryFindResource("ResourceDictionaryGen") as ResourceDictionary;
            if (resourceDictionary == null || !resourceDictionary.Contains("TextBoxPadding"))
            {
                return;
            }

            this.Style = resourceDictionary["TextBoxPadding"] as Style;
        }

        /// <summary>
        /// Return clears keyboard focus, which raises OnIsKeyboardFocusedChanged with false, so the
        /// text is saved.
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // To move focus to another control
                Keyboard.ClearFocus(); 
            }
        }

        public bool ShowNullInsteadEmptyString
        {
            get { return (bool)GetValue(ShowNullInsteadEmptyStringProperty); }
            set { SetValue(ShowNullInsteadEmptyStringProperty, value); }
        }

        /// <summary>
        /// Decides on focus loss whether the text is saved or replaced by a re-read of the cell.
        /// </summary>
        public bool IsValid { get; set; }

        public string FieldName
        {
            get
            {
                return (string)this.GetValue(FieldProperty);
            }

            set
            {
                this.SetValue(FieldProperty, value);
            }
        }

        public string TableName
        {
            get
            {
                return (string)this.GetValue(TableNameProperty);
            }

            set
            {
                this.SetValue(TableNameProperty, value);
            }
        }

        public string KeysValues
        {
            get
            {
                return (string)this.GetValue(KeysProperty);
            }

            set
            {
                this.SetValue(KeysProperty, value);
            }
        }

        public Msi Msi
        {
            get
            {
                return (Msi)GetValue(MsiProperty);
            }

            set
            {
                this.SetValue(MsiProperty, value);
            }
        }

        public Collection<KeyValuePair<string, string>> AdditionalTablesAndFields
        {
            get
            {
                return (Collection<KeyValuePair<string, string>>)this.GetValue(AdditionalTablesAndFieldsProperty);
            }

            set
            {
                this.SetValue(AdditionalTablesAndFieldsProperty, value);
            }
        }

        public bool AddRemoveRow
        {
            get
            {
                return (bool)GetValue(AddRemoveRowProperty);
            }

            set
            {
                this.SetValue(AddRemoveRowProperty, value);
            }
        }

        /// <summary>
        /// Clear shows the marker or an empty string without reading the Msi. Otherwise, for
        /// example, an empty cell with ShowNullInsteadEmptyString on shows "&lt;null&gt;", and a
        /// cell holding "abc" shows "abc".
        /// </summary>
        protected void RefreshText(MsiChangeType changeType)
        {
            if (changeType == MsiChangeType.Clear)
            {
                // We just received unloaded MSI ChangeType event
                this.Text = ShowNullInsteadEmptyString ? NullString : string.Empty;
                return;
            }

            var newText = Helper.GetCellText(this.Msi, TableName, KeysValues, FieldName);
            this.Text = string.IsNullOrEmpty(newText) && ShowNullInsteadEmptyString ? NullString : newText;
        }

        /// <summary>
        /// Runs the focus handler as though focus had just been lost (new value false), so the text
        /// is saved and redisplayed without moving focus. KeysProperty only labels the event args;
        /// the handler reads only NewValue.
        /// </summary>
        public void UpdateText()
        {
            this.OnIsKeyboardFocusedChanged(new DependencyPropertyChangedEventArgs(KeysProperty, true, false));
        }

        /// <summary>
        /// For change focus validation.
        /// </summary>
        /// <param name="e">The DependencyPropertyChangedEventArgs value.</param>
        protected override void OnIsKeyboardFocusedChanged(DependencyPropertyChangedEventArgs e)
        {
            // On gaining focus, the "<null>" marker is cleared so the user edits an empty box, and
            // nothing is saved.
            if (e.NewValue != null && (bool) e.NewValue)
            {
                if (ShowNullInsteadEmptyString &&
                    Text.Equals(NullString))
                {
                    Text = string.Empty;
                }

                base.OnIsKeyboardFocusedChanged(e);
                return;
            }

            // Text is captured before the saves and restored afterwards, so any change to Text
            // during them is undone and the box shows the text as it was when focus was lost.
            string savedText = Text;

            // We are not focused so erase focus logic here
            if (!this.IsReadOnly && this.IsValid)
            {
                // With the option on, a box showing "<null>" saves an empty string to the main
                // field.
                Helper.SetCellText(Msi,
                    TableName,
                    KeysValues,
                    FieldName,
                    ShowNullInsteadEmptyString && Text.Equals(NullString) ? string.Empty : Text,
                    AddRemoveRow);
                // Each extra pair gets the same value under the same row key, in collection order,
                // after the main field is written.
                if (AdditionalTablesAndFields != null && AdditionalTablesAndFields.Count > 0)
                {
                    foreach (var pair in AdditionalTablesAndFields)
                    {
                        Helper.SetCellText(Msi,
                            pair.Key,
                            KeysValues,
                            pair.Value,
                            ShowNullInsteadEmptyString && Text.Equals(NullString) ? string.Empty : savedText,
                            AddRemoveRow);
                    }
                }
            }

            Text = savedText;
            // After saving, an empty value is shown again as the marker when the option is on.
            if (ShowNullInsteadEmptyString && string.IsNullOrEmpty(Text))
            {
                Text = NullString;
            }

            // For an invalid value, the typed text is replaced on the UI thread by a re-read of
            // the stored cell.
            if (!this.IsValid)
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() => this.RefreshText(MsiChangeType.AfterUpdate));
            }

            base.OnIsKeyboardFocusedChanged(e);
        }

        /// <summary>
        /// Any registered property change queues a refresh. Only TableName and Msi changes also
        /// subscribe to MsiChanged.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject dependencyObject,
                                                    DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var editBox = dependencyObject as MsiCellEditBox;
            if (editBox == null)
            {
                return;
            }

            if (dependencyPropertyChangedEventArgs.Property.Name == "TableName" ||
                dependencyPropertyChangedEventArgs.Property.Name == "Msi")
            {
                editBox.SubscribeToTableChange();
            }

            DispatcherHelper.CheckBeginInvokeOnUI(() => editBox.RefreshText(MsiChangeType.AfterUpdate));
        }

        /// <summary>
        /// Nothing is subscribed until both TableName and Msi are set.
        /// </summary>
        private void SubscribeToTableChange()
        {
            if (!string.IsNullOrEmpty(this.TableName) && this.Msi != null)
            {
                this.Msi.MsiChanged += OnMsiChanged;
            }
        }

        private void OnMsiChanged(MsiTable table, MsiRow row, MsiColumn column, MsiChangeType changeType)
        {
            // A Reload refreshes the text whatever table or row is given. Other changes need both
            // a table and a row to be matched against this cell.
            if (changeType == MsiChangeType.Reload)
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() => this.RefreshText(changeType));
                return;
            }

            if (table == null ||
                row == null)
            {
                return;
            }

            // The row's key is taken now, but it is compared with KeysValues inside the queued
            // action, using TableName and KeysValues as they are when that action runs.
            var key = row.GetDictionaryKey();

            // Do not 'Invoke' but 'BeginInvoke' because we prefer to abandon update of this small textblock (it will be refreshed at focus event)
            // if the UI is busy as when the randomly updated many UI elements
            DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                                  {
                                                      // Only a change to this same table and row refreshes
                                                      // the box; changes to other cells are ignored.
                                                      if (table.TableName == this.TableName &&
                                                          this.KeysValues == key)
                                                      {
                                                          this.RefreshText(changeType);
                                                      }
                                                  });
        }
    }
}
