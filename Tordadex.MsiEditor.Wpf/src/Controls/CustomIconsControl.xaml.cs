/*
 * Lets the user pick an icon for an MSI cell from a popup. KeyValue holds the chosen icon's key,
 * ImageSelect shows its image, and ListBoxImages lists the icons from the Msi object's icon lookup
 * map. Setting Msi moves the refresh subscriptions from the old package to the new one and fills
 * the list, while a later KeyValue change only redraws the preview; both paths end in
 * LoadReloadIcon. Choosing a list item, the no-icon entry or an imported icon writes KeyValue, and
 * an import also adds an Icon table row through an undoable operation. Handlers on the host window
 * close the popup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Tordadex.MsiEditor;
using Tordadex.MsiEditor.Helpers;
using Tordadex.MsiEditor.Lookup.LookupMaps;
using Tordadex.MsiEditor.UndoRedo;
using Tordadex.MsiEditor.Wpf.Commands;
using Tordadex.MsiEditor.Wpf.Helpers;
using Tordadex.MsiEditor.Wpf.ViewModels;
using Tordadex.MsiEditor.Wpf.Views;
using TranslationByMarkupExtension;
using Image = System.Windows.Controls.Image;
using ListView = System.Windows.Controls.ListView;

namespace Tordadex.MsiEditor.Wpf.Controls
{
    public partial class CustomIconsControl
    {
        #region Dependency properties
        public static readonly DependencyProperty MsiProperty = DependencyProperty.Register(
            "Msi", typeof(Msi), typeof(CustomIconsControl),
            new PropertyMetadata(MsiChangedCallback));
        
        /// <summary>
        /// Static callback shared by all instances; the affected control is recovered from the
        /// dependency object argument.
        /// </summary>
        private static void MsiChangedCallback(DependencyObject ob, DependencyPropertyChangedEventArgs ar)
        {
            //extract control
            var control = ob as CustomIconsControl;
            if (control == null)
            {
                return;
            }

            var msi = ar.NewValue as Msi;
            var oldMsi = ar.OldValue as Msi;
            // Unhooking the old package first keeps its load and lookup events from refreshing
            // this control after it has been replaced.
            if (oldMsi != null)
            {
                oldMsi.OnCompletelyLoaded -= control.UpdateControl;
                oldMsi.LookupMaps.LookupsUpdated -= control.UpdateControl;
            }
            if (msi != null)
            {
                msi.OnCompletelyLoaded += control.UpdateControl;
                msi.LookupMaps.LookupsUpdated += control.UpdateControl;
                
                // The list may be empty here if lookups are not loaded yet; the OnCompletelyLoaded
                // and LookupsUpdated subscriptions refill it later.
                control.ListBoxImages.ItemsSource = control.CreateIconsCollection();
                control.LoadReloadIcon();
            }
        }

        public static readonly DependencyProperty KeyValueProperty = DependencyProperty.Register(
            "KeyValue", typeof(string), typeof(CustomIconsControl),
            new PropertyMetadata(KeyChangedCallback));
        
        public static readonly DependencyProperty IsButtonOpenEnabledProperty = DependencyProperty.Register(
            "IsButtonOpenEnabled", typeof(bool), typeof(CustomIconsControl));
        
        private static void KeyChangedCallback(DependencyObject ob, DependencyPropertyChangedEventArgs ar)
        {
            //extract control
            var control = ob as CustomIconsControl;
            // With no Msi, the key change is ignored here, but MsiChangedCallback calls
            // LoadReloadIcon once a package is set, so a key assigned earlier is still shown.
            if (control == null || control.Msi == null)
            {
                return;
            }
            control.LoadReloadIcon();
        }
        #endregion

        private ICommand buttonClickCommand;

        public NoIconType NoIconType { get; set; }

        public Msi Msi
        {
            get { return (Msi)GetValue(MsiProperty); }
            set { SetValue(MsiProperty, value); }
        }
        public string KeyValue
        {
            get { return (string)GetValue(KeyValueProperty); }
            set { SetValue(KeyValueProperty, value); }
        }
        public bool IsButtonOpenEnabled
        {
            get { return (bool)GetValue(IsButtonOpenEnabledProperty); }
            set { SetValue(IsButtonOpenEnabledProperty, value); }
        }

        public CustomIconsControl()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            var window = Window.GetWindow(this);
            if (window == null)
            {
                return;
            }

            // Clicks on the icon button are excluded so that pressing it toggles the popup through
            // ButtonBase_OnClick instead of closing it and then reopening it.
            window.PreviewMouseDown += (a, args) =>
            {
                if (!PopupControl.IsMouseOver && !IconButton.IsMouseOver)
                {
                    PopupControl.IsOpen = false;
                }
            };
            // Moving the window or losing keyboard focus closes the popup as well.
            window.LocationChanged += (a, args) =>
            {
                PopupControl.IsOpen = false;
            };
            window.LostKeyboardFocus += (a, args) =>
            {
                PopupControl.IsOpen = false;
            };
            window.PreviewKeyDown += (o, args) =>
            {
                if (args.Key == Key.Escape && PopupControl.IsOpen)
                {
                    PopupControl.IsOpen = false;
                }
            };
        }

        public ICommand ButtonClickCommand
        {
            // Created once on first access; the handler ignores its arguments, so null sender and
            // args are passed.
            get { return buttonClickCommand ?? (buttonClickCommand = new Command(param => ButtonBase_OnClick(null, null), null)); }
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            PopupControl.IsOpen = !PopupControl.IsOpen;
        }

        private void UIElement_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var img = e.Source as Image;
            // This only changes the preview image; KeyValue is written by
            // ListBoxImages_OnSelectionChanged. In read-only mode the preview stays unchanged.
            if (img != null && Msi != null && !Msi.IsReadOnlyMode)
            {
                ImageSelect.Source = img.Source;
            }
        }
        
        private void SetNoIcon_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The no-icon image is set directly so the preview updates even without an Msi.
            // Clearing KeyValue also runs KeyChangedCallback, which shows the same image when a
            // package is present.
            ImageSelect.Source = SetNoIcon.Source;
            KeyValue = null;
            PopupControl.IsOpen = false;
        }

        /// <summary>
        /// Each enter and leave pair swaps the popup caption, and leaving restores the
        /// Avalible_Icons text.
        /// </summary>
        private void SetNoIcon_OnMouseEnter(object sender, MouseEventArgs e)
        {
            TextBlockInfo.Text = ResxTranslationProvider.TranslateFromResource("Set_n_icon");
        }

        private void SetNoIcon_OnMouseLeave(object sender, MouseEventArgs e)
        {
            TextBlockInfo.Text = ResxTranslationProvider.TranslateFromResource("Avalible_Icons");
        }

        private IEnumerable<IconMapItem> CreateIconsCollection()
        {
            // Returns an empty list until lookups are loaded. Otherwise the result is a fresh
            // snapshot holding only icons that have an image, so later map changes appear only
            // after UpdateControl rebuilds it.
            if (Msi == null || !Msi.LookupMaps.IsLoaded)
            {
                return new List<IconMapItem>();
            }
            else
            {
                return new List<IconMapItem>(Msi.LookupMaps.IconMap.Values.Where(item => item.IconImageSource != null));
            }
        }

        private void UpdateControl(object sender, EventArgs eventArgs)
        {
            // Both steps touch UI elements, so they are handed to
            // DispatcherHelper.CheckBeginInvokeOnUI rather than run directly in the event handler.
            DispatcherHelper.CheckBeginInvokeOnUI(
                () =>
                        {
                            ListBoxImages.ItemsSource = CreateIconsCollection();
                            LoadReloadIcon();
                        });
        }

        private void LoadReloadIcon()
        {
            var mapKeyStr = KeyValue;
            if (! string.IsNullOrEmpty(mapKeyStr) &&
                Msi != null)
            {
                IconMapItem item;
                // On a miss, TryGetValue leaves item null, so an unknown key such as one not yet
                // in IconMap shows the no-icon image, as does a known icon without an image.
                Msi.LookupMaps.IconMap.TryGetValue(mapKeyStr, out item);
                ImageSelect.Source = item != null && item.IconImageSource != null
                                         ? item.IconImageSource
                                         : SetNoIcon.Source;
            }
            else
            {
                ImageSelect.Source = SetNoIcon.Source;
            }
        }

        private void ListBoxImages_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ListBoxImages.SelectedItems.Count > 0)
            {
                var item = ListBoxImages.SelectedItems[0] as IconMapItem;
                if (item != null)
                {
                    // KeyValue is written through the dispatcher rather than inline; the popup
                    // closes on any selection change, including one that leaves nothing selected.
                    DispatcherHelper.CheckBeginInvokeOnUI(() => KeyValue = item.MapItemId);
                }
            }
            PopupControl.IsOpen = false;
        }

        private void ExtractIcon_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The popup is closed first so it does not stay open over the modal dialogs that
            // follow.
            PopupControl.IsOpen = false;
            if (Msi == null)
            {
                return;
            }
            var ofd = new Microsoft.Win32.OpenFileDialog
                          {
                              CheckFileExists = true,
                              Filter =
                                  "Icon Files|*.ico;*.exe;*.dll|Programs|*.exe|Libraries|*.dll|Icons|*.ico|All Files|*.*",
                              Title = ResxTranslationProvider.TranslateFromResource("ImportIconSelectTitle")
                          };
            var showDialogResult = ofd.ShowDialog();
            // ShowDialog returns null or false when the user cancels, and the import stops there.
            if (showDialogResult == null || ! showDialogResult.Value)
            {
                return;
            }
            var exeLocation = ofd.FileName;
            var extractIconWindow = new SelectIconWindow(exeLocation, Msi.TempMsiIconsFolderPath);
            // The view model is captured from DataContext so its selection can be read after the
            // modal window closes.
            var extractIconViewModel = extractIconWindow.DataContext as SelectIconViewModel;
            extractIconWindow.ShowDialog();

            // Nothing is imported unless the window produced both a selected image and a path to
            // its icon file.
            if (extractIconViewModel == null || extractIconViewModel.SelectedImage == null || extractIconViewModel.SelectedIconPath == null)
            {
                return;
            }

            var iconFile = new FileInfo(extractIconViewModel.SelectedIconPath);
            var iconName = extractIconViewModel.SelectedImage.ImageName;
            // The name and file data are read before Dispose, so only values already copied out
            // are used afterwards.
            extractIconViewModel.Dispose();

            var msi = Msi;
            var iconMsiRow = TableHelper.AddRowToIconTable(msi, iconName, iconFile.FullName, iconFile.Length);
            var msiOperation = new AddRowOperation(iconMsiRow);
            // The operation is registered in the undo history, then its Do runs on a thread-pool
            // task that is not awaited. KeyValue is set at once; if the icon map does not hold the
            // name yet, the no-icon image shows until a LookupsUpdated event refreshes the
            // control.
            Msi.UndoRedoHistory.Do(msiOperation);
            Task.Factory.StartNew(msiOperation.Do);
            KeyValue = iconName;
        }

        private void ExtractIcon_OnMouseEnter(object sender, MouseEventArgs e)
        {
            TextBlockInfo.Text = ResxTranslationProvider.TranslateFromResource("ImportIconImportFromFile");
        }

        private void ExtractIcon_OnMouseLeave(object sender, MouseEventArgs e)
        {
            TextBlockInfo.Text = ResxTranslationProvider.TranslateFromResource("Avalible_Icons");
        }
    }
}
