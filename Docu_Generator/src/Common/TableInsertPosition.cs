namespace Docu_Generator.Common
{
    /// <summary>
    /// The table row of a template that the screenshots fill: one copy of it for each screenshot,
    /// the image in its first cell and the text in its second (or under the image).
    /// </summary>
    public struct TableInsertPosition
    {
        public TableInsertPosition(int tableIndex, int rowIndex)
            : this()
        {
            this.TableIndex = tableIndex;
            this.RowIndex = rowIndex;
        }

        public int TableIndex { get; private set; }

        public int RowIndex { get; private set; }
    }
}
