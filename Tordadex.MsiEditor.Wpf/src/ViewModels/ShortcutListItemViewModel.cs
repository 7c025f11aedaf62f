using Tordadex.MsiEditor.Lookup.LookupMaps;
using Tordadex.MsiEditor.Lookup.LookupMaps.Interfaces;
using Tordadex.MsiEditor.UndoRedo;

namespace Tordadex.MsiEditor.Wpf.ViewModels
{
    /// <summary>
    /// A shortcut of the Shortcuts tab: a row of the Shortcut table (Msi), or an internet
    /// shortcut, the URL line of a .url file of the IniFile table (Lnk). Details is what the tab
    /// shows of it: this item for a Shortcut row (ShortcutParametres), the URL shortcut's view
    /// model for an internet shortcut (UrlShortcutDetails).
    /// </summary>
    public class ShortcutListItemViewModel : ViewModelBase
    {
        private bool isSelected;

        private object details;

        public ShortcutListItemViewModel(LookupMaps maps, IMapItem mapItem)
        {
            MapItem = mapItem;
            Msi = maps.Msi;
            var iniFileItem = mapItem as IniFileMapItem;
            ShortcutType = iniFileItem == null ? ShortcutItemType.Msi : ShortcutItemType.Lnk;
            FileName = iniFileItem == null ? ((ShortcutMapItem)mapItem).FileName : iniFileItem.FileName;
        }

        public IMapItem MapItem { get; private set; }

        public Msi Msi { get; private set; }

        public ShortcutItemType ShortcutType { get; private set; }

        public string FileName { get; private set; }

        public bool IsSelected
        {
            get
            {
                return isSelected;
            }

            set
            {
                isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public object Details
        {
            get { return details ?? (details = ShortcutType == ShortcutItemType.Lnk ? new UrlShortcutDetailsViewModel((IniFileMapItem)MapItem, Msi) : (object)this); }
        }

        /// <summary>
        /// The WkDir of a Shortcut row; a change goes through the history.
        /// </summary>
        public string WorkingDirectory
        {
            get
            {
                return MapItem.CurrentMsiRow["WkDir"] as string;
            }

            set
            {
                if (value != WorkingDirectory && !Msi.IsReadOnlyMode)
                {
                    var row = MapItem.CurrentMsiRow;
                    var operation = new EditCellOperation(row, row.Table.Columns["WkDir"], row["WkDir"], value);
                    Msi.UndoRedoHistory.Do(operation);
                    operation.Do();
                }
            }
        }
    }
}
