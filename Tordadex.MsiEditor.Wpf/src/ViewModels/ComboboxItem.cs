namespace Tordadex.MsiEditor.Wpf.ViewModels
{
    /// <summary>
    /// A feature offered by a combo box: its name, the index of its row, and whether it was made
    /// in the dialog and is not in the table yet.
    /// </summary>
    public class ComboboxItem
    {
        public ComboboxItem(string name, int index, bool isNew)
        {
            Name = name;
            Index = index;
            IsNew = isNew;
        }

        public string Name { get; private set; }

        public int Index { get; private set; }

        public bool IsNew { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
