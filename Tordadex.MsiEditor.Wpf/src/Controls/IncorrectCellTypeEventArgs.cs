/*
 * Carries a cell edit: the row index, column index and new string value are fixed at construction
 * and read-only afterwards. It also has a settable MsiRow reference that the constructor leaves
 * null.
 */
using Tordadex.MsiEditor.Wpf.Commands;
using Tordadex.MsiEditor.Wpf.Controls;

namespace Tordadex.MsiEditor.Wpf.Controls
{
    public class IncorrectCellTypeEventArgs
    {
        private int column;
        private int row;

        public int Row
        {
            get
            {
                return row;
            }
        }

        public int Column
        {
            get
            {
                return column;
            }
        }

        private string newValue;

        public string NewValue
        {
            get
            {
                return newValue;
            }
        }

        public MsiRow rowR { get; set; }

        /// <summary>
        /// The arguments are stored as given, with no range check.
        /// </summary>
        public IncorrectCellTypeEventArgs(int rowIndex, int columnIndex, string newVal)
        {
            row = rowIndex;
            column = columnIndex;
            newValue = newVal;
        }
    }
}
