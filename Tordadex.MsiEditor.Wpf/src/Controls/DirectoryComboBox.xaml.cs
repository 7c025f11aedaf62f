/*
 * A WPF control for picking one directory of the current MSI by its ID, listing entries sorted by
 * full target path. Setting CurrentMsi subscribes the control to that MSI's DirectoryMapUpdated
 * event, and each update rebuilds the list through UpdateAttributes, which applies it through the
 * dispatcher helper. MainText holds the chosen directory ID and stays in step both ways: setting
 * it selects the matching item, and picking an item writes its ID back. With
 * IsPrimaryShortcutFolder set, directories tied to configured primary shortcut roots go first,
 * followed by a null separator. The add button inserts a Directory row and snapshots the list so
 * the next rebuild can select the new directory.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Tordadex.Common.Logging;
using Tordadex.MsiEditor.Extensions;
using Tordadex.MsiEditor.Wpf.Configuration;
using System.Collections.Generic;
using Tordadex.MsiEditor.Lookup.LookupMaps;
using Tordadex.MsiEditor.Wpf.Helpers;

namespace Tordadex.MsiEditor.Wpf.Controls
{
    public partial class DirectoryComboBox
    {
        /// <summary>
        /// One combo box entry; DirectoryId is a key of the directory map and is the value compared
        /// with MainText.
        /// </summary>
        private class DirectoryComboBoxItem
        {
            public string DirectoryId { get; set; }
            public string FullTargetPath { get; set; }
            /// <summary>
            /// Set only in primary-shortcut mode, where it drives both the ordering and the
            /// separator position.
            /// </summary>
            public bool IsPrimaryShortcutFolder { get; set; }
        }

        #region Constructor

        public DirectoryComboBox()
        {
            InitializeComponent();
        }
        
        #endregion

        #region Dependency properties

        /// <summary>
        /// Changing this runs PropCallBack, which moves the map-update subscription from the old
        /// MSI to the new one.
        /// </summary>
        public static readonly DependencyProperty CurrentMsiProperty = DependencyProperty.Register(
          "CurrentMsi",
          typeof(Msi),
          typeof(DirectoryComboBox),
          new PropertyMetadata(PropCallBack));

        public Msi CurrentMsi
        {
            get { return (Msi) GetValue(CurrentMsiProperty); }
            set { SetValue(CurrentMsiProperty, value); }
        }

        #endregion

        #region Properties

        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register(
            "ItemTemplate",
            typeof(DataTemplate),
            typeof(DirectoryComboBox));

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        /// <summary>
        /// Snapshot of the items taken after a Directory row is inserted; while non-null, the next
        /// rebuild sets MainText to the first ID missing from it and then clears it.
        /// </summary>
        private IEnumerable<DirectoryComboBoxItem> oldDirectoryList;

        /// <summary>
        /// Each change runs SetSelectedItem to select the item with this directory ID.
        /// </summary>
        public static readonly DependencyProperty MainTextProperty = DependencyProperty.Register(
           "MainText",
           typeof(string),
           typeof(DirectoryComboBox),
           new PropertyMetadata(SetSelectedItem));

        public string MainText
        {
            get { return (string)GetValue(MainTextProperty); }
            set { SetValue(MainTextProperty, value); }
        }

        /// <summary>
        /// Plain property read during each rebuild, so a change only takes effect at the next
        /// rebuild.
        /// </summary>
        public bool IsPrimaryShortcutFolder { get; set; }

        #endregion

        #region Event handlers

        private static void PropCallBack(DependencyObject obj, DependencyPropertyChangedEventArgs arg)
        {
            var control = obj as DirectoryComboBox;
            if (control == null) return;

            var oldVal = arg.OldValue as Msi;
            var newVal = arg.NewValue as Msi;
            // Unhooking the old MSI stops a replaced MSI from still triggering rebuilds here; a
            // null new value leaves the current list in place.
            if (oldVal != null)
            {
                oldVal.LookupMaps.DirectoryMapUpdated -=
                    control.LookupMapsOnDirectoryMapUpdated;
            }
            if (newVal != null)
            {
                newVal.LookupMaps.DirectoryMapUpdated +=
                    control.LookupMapsOnDirectoryMapUpdated;
                control.UpdateAttributes(newVal.LookupMaps);
            }
        }

        private static void SetSelectedItem(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var directoryComboBox = d as DirectoryComboBox;
            if (directoryComboBox.SelectComboBox.ItemsSource != null)
            {
                // Null separator entries are skipped; when no ID matches, the selection is
                // cleared.
                directoryComboBox.SelectComboBox.SelectedItem = directoryComboBox.SelectComboBox.ItemsSource.Cast<DirectoryComboBoxItem>()
                    .FirstOrDefault(x => x != null && x.DirectoryId == directoryComboBox.MainText);
            }
        }

        private void AddButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Without a Directory table, a warning notification is shown and nothing is inserted.
            if (CurrentMsi.Tables["Directory"] != null)
            {
                var model = new ViewModels.MsiTableViewModel { Table = CurrentMsi.Tables["Directory"] };
                model.InsertRowCommand.Execute(this);
                oldDirectoryList = SelectComboBox.ItemsSource.Cast<DirectoryComboBoxItem>().ToList();
            }
            else
            {
                Notifications.NotificationSupervisor.ShowCommonNotification(
                            TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("AddFilesWindowTitle"),
                            TranslationByMarkupExtension.ResxTranslationProvider.TranslateFromResource("AddFilesWindowTableNotExistWarningMessage"),
                            Notifications.IconType.Warning, false);
            }
        }

        private void LookupMapsOnDirectoryMapUpdated(object sender, UpdateEventArgs updateEventArgs)
        {
            var lookupMaps = sender as LookupMaps;
            if (lookupMaps != null)
            {
                UpdateAttributes(lookupMaps);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds the item list from the directory map and applies it; any exception is logged
        /// instead of propagating.
        /// </summary>
        private void UpdateAttributes(LookupMaps lookupMaps)
        {
            try
            {
                IList<DirectoryComboBoxItem> items;
                if (IsPrimaryShortcutFolder == false)
                {
                    items =
                         new List<DirectoryComboBoxItem>(
                             lookupMaps.DirectoryMap
                             .Select(x => new DirectoryComboBoxItem()
                             {
                                 DirectoryId = x.Key,
                                 FullTargetPath = x.Value.FullTargetPath
                             })
                             .OrderBy(x => x.FullTargetPath)
                            );
                }
                else
                {
                    // Roots come from the lookup configuration; a directory is marked when its ID
                    // equals a root's DirecotryId.
                    var primaryRoots = GeneralConfig.LookupConfiguration.RootDirectories.Where(x => x.IsPrimaryShortcutFolder)
                                                                                        .ToArray();
                    var directoryList = lookupMaps.DirectoryMap
                         .Select(x => new DirectoryComboBoxItem()
                         {
                             DirectoryId = x.Key,
                             FullTargetPath = x.Value.FullTargetPath,
                         })
                         .OrderBy(x => x.FullTargetPath)
                         .ToList();

                    foreach (var root in primaryRoots)
                    {
                        directoryList
                            .Where(x => x.DirectoryId == root.DirecotryId)
                            .ForEach(y => y.IsPrimaryShortcutFolder = true);
                    }

                    // The new list holds the same item objects, so flags set inside
                    // FindChildOfPrimaryFolder apply to directoryList's items too.
                    var searchList = FindChildOfPrimaryFolder(new List<DirectoryComboBoxItem>(directoryList));
                    // The sort key is false for marked items, so they come first; OrderBy is
                    // stable, keeping path order in each group. Example: paths A (marked), B, C
                    // (marked) become A, C, B, and the separator then goes before B.
                    var resultList = searchList.OrderBy(x => x.IsPrimaryShortcutFolder == false).ToList();
                    items = InsertNullItemAsSeparator(resultList);

                }

                // ItemsSource, SelectedItem and MainText are only set inside this dispatcher call.
                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        SelectComboBox.ItemsSource = items;
                        SelectComboBox.SelectedItem = items.FirstOrDefault(x => x != null && x.DirectoryId == MainText);

                        if (SelectComboBox.ItemsSource != null && oldDirectoryList != null)
                        {
                            // Example: snapshot IDs {A, B}, new IDs {A, B, C} gives MainText = C,
                            // which selects C; with no new ID, MainText becomes null.
                            MainText = SelectComboBox.ItemsSource.Cast<DirectoryComboBoxItem>()
                                           .Where(item => item != null)
                                           .Select(item => item.DirectoryId)
                                           .Except(oldDirectoryList.Where(directory => directory != null)
                                                                   .Select(directory => directory.DirectoryId))
                                           .FirstOrDefault();
                            oldDirectoryList = null;
                        }
                    });
            }
            catch (Exception ex)
            {
                Logger.Log(LogLevel.Error, ex, "Directory ComboBox could not update ItemsSource collection.");
            }
        }

        #endregion

        /// <summary>
        /// For each marked item, marks every entry whose FullTargetPath contains that item's ID as
        /// a substring. Entries marked this way that appear later in the list act as roots in turn.
        /// Only properties change, so iterating the same list is allowed.
        /// </summary>
        private List<DirectoryComboBoxItem> FindChildOfPrimaryFolder(List<DirectoryComboBoxItem> list)
        {
            foreach (var item in list)
            {
                if (item.IsPrimaryShortcutFolder)
                {
                    var rootId = item.DirectoryId;
                    foreach (var directory in list)
                    {
                        if (directory.FullTargetPath.Contains(rootId))
                        {
                            directory.IsPrimaryShortcutFolder = true;
                        }
                    }
                }
            }

            return list;
        }

        // inserts a null item as a separator between valid/invalid directory items in combobox
        private IList<DirectoryComboBoxItem> InsertNullItemAsSeparator(List<DirectoryComboBoxItem> list)
        {
            // Inserts one null at the first place where a marked item is followed by an unmarked
            // one, then stops; if all or none are marked, no separator is added.
            for (var i = 0; i < list.Count; i++)
            {
                if (i > 0)
                {
                    if (list[i-1].IsPrimaryShortcutFolder && list[i].IsPrimaryShortcutFolder == false)
                    {
                        var s = list.IndexOf(list[i]);
                        list.Insert(s, null);
                        break;
                    }
                }
            }
            return list;
        }

        private void SelectComboBoxSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedItem = SelectComboBox.SelectedItem as DirectoryComboBoxItem;
            // A null selection (the separator or a cleared selection) leaves MainText as it was.
            if (selectedItem == null) return;

            // Writing only on a difference avoids reassigning MainText to the value it already
            // holds.
            if (MainText != selectedItem.DirectoryId)
            {
                MainText = selectedItem.DirectoryId;
            }
        }
    }
}
