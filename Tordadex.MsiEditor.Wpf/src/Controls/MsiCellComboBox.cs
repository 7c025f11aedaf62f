/*
 * A combo box tied to one cell of an MSI table, named by TableName, the row key KeysValues and the
 * column FieldName, that shows the cell's text and writes edits back. Setting any of those three
 * properties or Msi queues a re-read of the cell through Helper.GetCellText. Setting TableName or
 * Msi also subscribes to the Msi's MsiChanged event, so a reload or a change to this same table
 * and row refreshes the text. When keyboard focus leaves the control, the text is saved through
 * Helper.SetCellText if the box is editable and IsValid is true. If IsValid is false, a refresh is
 * queued instead. Opening the drop-down pushes the ItemsSource binding back to its source.
 */
namespace Tordadex.MsiEditor.Wpf.Controls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using Tordadex.MsiEditor.Wpf.Helpers;

    public class MsiCellComboBox : ComboBox
    {
        /// <summary>
        /// Changing any of FieldName, TableName, KeysValues or Msi runs PropertyChangedCallback,
        /// which queues a refresh of the shown text.
        /// </summary>
        public static readonly DependencyProperty FieldNameProperty = DependencyProperty.Register("FieldName",
                                                                                                   typeof(string),
                                                                                                   typeof(MsiCellComboBox),
                                                                                                   new PropertyMetadata(PropertyChangedCallback));

        public static readonly DependencyProperty TableNameProperty = DependencyProperty.Register("TableName",
                                                                                                  typeof(string),
                                                                                                  typeof(MsiCellComboBox),
                                                                                                  new PropertyMetadata(PropertyChangedCallback));

        public static readonly DependencyProperty KeysValuesProperty = DependencyProperty.Register("KeysValues",
                                                                                                   typeof(string),
                                                                                                   typeof(MsiCellComboBox),
                                                                                                   new PropertyMetadata(PropertyChangedCallback));

        public static readonly DependencyProperty MsiProperty = DependencyProperty.Register("Msi",
                                                                                            typeof(Msi),
                                                                                            typeof(MsiCellComboBox),
                                                                                            new PropertyMetadata(PropertyChangedCallback));

        /// <summary>
        /// Bound one-way to IsDropDownOpen in the constructor, so its change callback fires each
        /// time the drop-down opens or closes.
        /// </summary>
        public static readonly DependencyProperty IsPopUpOpenedProperty = DependencyProperty.Register("IsPopUpOpened",
                                                                                           typeof(bool),
                                                                                           typeof(MsiCellComboBox),
                                                                                           new PropertyMetadata(IsPopUpOpenedPropertyChanged));


        public MsiCellComboBox()
        {
            // IsValid starts true, so leaving focus saves the text unless other code sets it to
            // false.
            this.IsValid = true;
            Loaded += this.ComboBoxLoaded;

            // Source is the combo box itself, and OneWay means values flow only from
            // IsDropDownOpen into IsPopUpOpened.
            var isPopUpOpenedBinding = new Binding("IsDropDownOpen")
            { Mode = BindingMode.OneWay, Source = this };

            this.SetBinding(IsPopUpOpenedProperty, isPopUpOpenedBinding);
        }

        public bool IsPopUpOpened
        {
            get { return (bool) GetValue(IsPopUpOpenedProperty); }
            set { SetValue(IsPopUpOpenedProperty, value); }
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

        /// <summary>
        /// A plain CLR property, not a dependency property; it decides on focus loss whether the
        /// text is saved or re-read.
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// A Clear change empties the box without touching the Msi; any other change type re-reads
        /// the cell with the current table, key and field.
        /// </summary>
        private void RefreshText(MsiChangeType changeType)
        {
            if (changeType == MsiChangeType.Clear)
            {
                // We just received unloaded MSI ChangeType event
                this.Text = string.Empty;
                return;
            }

            this.Text = Helper.GetCellText(this.Msi, TableName, KeysValues, FieldName);
        }

        /// <summary>
        /// For change focus validation.
        /// </summary>
        /// <param name="e">The DependencyPropertyChangedEventArgs value.</param>
        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            // Gaining focus within the control does nothing; all work happens when focus leaves
            // the control and its children.
            if ((bool)e.NewValue)
            {
                return;
            }

            // A read-only box or an invalid value is never written back to the cell.
            if (!this.IsReadOnly && this.IsValid)
            {
                Helper.SetCellText(Msi, this.TableName, this.KeysValues, this.FieldName, this.Text, false);
            }

            // For an invalid value, the cell text is re-read on the UI thread, replacing what was
            // typed.
            if (!this.IsValid)
            {
                DispatcherHelper.CheckBeginInvokeOnUI(() => this.RefreshText(MsiChangeType.AfterUpdate));
            }
        }

        private static void IsPopUpOpenedPropertyChanged(DependencyObject dependencyObject,
                                                DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            bool isPopUpOpened;
            // NewValue arrives boxed; its string form is parsed back to a bool.
            if (bool.TryParse(dependencyPropertyChangedEventArgs.NewValue.ToString(),
                              out isPopUpOpened))
            {
                if (isPopUpOpened)
                {
                    var comboBox = dependencyObject as ComboBox;
                    if (comboBox == null)
                    {
                        return;
                    }

                    // Only on opening: UpdateSource writes the current items back to the
                    // ItemsSource binding's source. An unbound ItemsSource has no expression and
                    // is skipped.
                    var bindingExpression = comboBox.GetBindingExpression(ItemsControl.ItemsSourceProperty);
                    if (bindingExpression != null)
                    {
                        bindingExpression.UpdateSource();
                    }
                }
            }
        }

        private static void PropertyChangedCallback(DependencyObject dependencyObject,
                                                    DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var comboBox = dependencyObject as MsiCellComboBox;
            if (comboBox == null)
            {
                return;
            }

            // Only TableName and Msi take part in the subscription, because SubscribeToTableChange
            // needs a non-empty table name and an Msi.
            if (dependencyPropertyChangedEventArgs.Property.Name == "TableName" ||
                dependencyPropertyChangedEventArgs.Property.Name == "Msi")
            {
                comboBox.SubscribeToTableChange();
            }

            // The refresh runs through DispatcherHelper.CheckBeginInvokeOnUI so the Text change
            // happens on the UI thread.
            DispatcherHelper.CheckBeginInvokeOnUI(() => comboBox.RefreshText(MsiChangeType.AfterUpdate));
        }

        private void ComboBoxLoaded(object sender, RoutedEventArgs e)
        {
            // PART_EditableTextBox is the text box inside the ComboBox template. The template is
            // looked up in Loaded, and a template without that part is skipped.
            var tb = this.Template.FindName("PART_EditableTextBox", this) as TextBox;
            if (tb != null)
            {
                tb.IsUndoEnabled = false;
            }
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

        /// <summary>
        /// A Reload refreshes the text whatever table or row is given. Any other change needs both
        /// a table and a row to be matched against this cell.
        /// </summary>
        private void OnMsiChanged(MsiTable table, MsiRow row, MsiColumn column, MsiChangeType changeType)
        {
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

            // The row's key is compared with KeysValues inside the queued action, so TableName and
            // KeysValues are read as they stand when it runs.
            var key = row.GetDictionaryKey();

            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                if (table.TableName == this.TableName &&
                    this.KeysValues == key)
                {
                    this.RefreshText(changeType);
                }
            });
        }
    }
}
