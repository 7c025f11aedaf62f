/*
 * Keeps a check box in step with one row of the Component table. The box is checked when that
 * row's ComponentId cell is null or empty, and unchecked after a DirectFileChange. Setting Msi or
 * KeysValues runs a shared callback that moves the MsiChanged subscription to the new database and
 * queues a refresh. Change events from the database are filtered by table and key before the cell
 * is read again, and every refresh goes through DispatcherHelper.CheckBeginInvokeOnUI.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Tordadex.MsiEditor.Lookup;
using MsiStandartTables = Tordadex.MsiEditor.Lookup.MsiStandartTables;
using Tordadex.MsiEditor.Wpf.Helpers;

namespace Tordadex.MsiEditor.Wpf.Controls
{
    public class ComponentGuidParameterCheckBox : CheckBox
    {
        public static readonly DependencyProperty MsiProperty = DependencyProperty.Register("Msi", typeof (Msi),
                                                                                            typeof (ComponentGuidParameterCheckBox),
                                                                                            new PropertyMetadata(
                                                                                                PropertyChangedCallback));

        public static readonly DependencyProperty KeysValuesProperty = DependencyProperty.Register("KeysValues",
                                                                                                typeof (string),
                                                                                                typeof (ComponentGuidParameterCheckBox),
                                                                                                new PropertyMetadata(
                                                                                                    PropertyChangedCallback));

        /// <summary>
        /// The style comes from the CheckBoxStyle entry of a ResourceDictionaryGen resource; if
        /// either is missing, the control keeps its default style.
        /// </summary>
        public ComponentGuidParameterCheckBox()
        {
            var res = TryFindResource("ResourceDictionaryGen") as ResourceDictionary;
            if (res == null || !res.Contains("CheckBoxStyle"))
                return;
            Style = res["CheckBoxStyle"] as Style;
        }
        public Msi Msi
        {
            get { return (Msi)GetValue(MsiProperty); }
            set
            {
                SetValue(MsiProperty, value);

            }
        }

        public string KeysValues
        {
            get { return (string)GetValue(KeysValuesProperty); }
            set
            {
                SetValue(KeysValuesProperty, value);

            }
        }

        /// <summary>
        /// Both dependency properties share this callback, so it checks Property.Name to tell which
        /// one changed.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            var checkBox = dependencyObject as ComponentGuidParameterCheckBox;
            if (checkBox == null)
                return;
            // Each new Msi value gets this control's handler attached to its MsiChanged event,
            // and the previous one loses it.
            if (dependencyPropertyChangedEventArgs.Property.Name == "Msi")
            {
                if (dependencyPropertyChangedEventArgs.OldValue != null)
                    ((Msi)dependencyPropertyChangedEventArgs.OldValue).MsiChanged -= checkBox.OnMsiChanged;
                checkBox.SubscribeToTableChange();
            }
            // A new key, or a new Msi once a key is set, is treated as an internal change so the cell
            // is read again. It waits until Msi is set, because the lookup needs a database.
            if ((dependencyPropertyChangedEventArgs.Property.Name == "KeysValues" || (dependencyPropertyChangedEventArgs.Property.Name == "Msi" && checkBox.KeysValues != null)) && checkBox.Msi!=null)
                checkBox.ChangeIsSelectedInThread(MsiStandartTables.MsiStandardTables.Component.ToString(), checkBox.KeysValues, MsiChangeType.InternalData);
        }

        /// <summary>
        /// A DirectFileChange unchecks the box without reading the database. Any other change reads
        /// ComponentId for the row in KeysValues, so a null or empty GUID checks the box and a
        /// present one clears it.
        /// </summary>
        private void ChangeIsSelected(MsiChangeType changeType)
        {
            if (changeType == MsiChangeType.DirectFileChange)
            {
                IsChecked = false;
                return;
            }
            var componentGuid = Helper.GetCellText(Msi, MsiStandartTables.MsiStandardTables.Component.ToString(), KeysValues, "ComponentId");
            IsChecked = string.IsNullOrEmpty(componentGuid);
        }

        private void SubscribeToTableChange()
        {
            if (Msi != null)
                Msi.MsiChanged += OnMsiChanged;
        }

        /// <summary>
        /// DatabaseOpened refreshes without the table and key filter. Other changes need both a
        /// table and a row, and an event with either one null is ignored.
        /// </summary>
        private void OnMsiChanged(MsiTable table, MsiRow row, MsiColumn column, MsiChangeType changeType)
        {
            if (changeType == MsiChangeType.DatabaseOpened)
                DispatcherHelper.CheckBeginInvokeOnUI(() => ChangeIsSelected(changeType));
            else
            {
                if (table == null || row == null)
                    return;
                ChangeIsSelectedInThread(table.TableName, row.GetDictionaryKey(), changeType);
            }
        }

        /// <summary>
        /// The table and key comparison runs inside the queued delegate, so it uses KeysValues as
        /// it stands when the delegate runs. For example, a change to another Component row, or to
        /// any row of another table, leaves the box as it is.
        /// </summary>
        private void ChangeIsSelectedInThread(string tableName, string keysValue, MsiChangeType changeType)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(() => {

                if (tableName == MsiStandartTables.MsiStandardTables.Component.ToString() && KeysValues == keysValue)
                    ChangeIsSelected(changeType);
            });
        }
        
    }
}
