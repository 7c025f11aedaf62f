using System;

namespace Tordadex.MsiEditor.CustomAction
{
    /// <summary>
    /// A row of a sequence table: the action, its condition and number. CustomAction is the
    /// custom action of that name, null for a standard action. Setting a value writes the cell
    /// through the history.
    /// </summary>
    public class SequenceItem
    {
        public SequenceItem(MsiRow row)
        {
            Row = row;
        }

        public MsiRow Row { get; private set; }

        public string Action
        {
            get { return Row["Action"].ToString(); }
        }

        public string Condition
        {
            get { return Row["Condition"].ToString(); }
            set { CustomActionHelper.EditCell(Row, "Condition", value); }
        }

        public int? Sequence
        {
            get { return Row["Sequence"] == DBNull.Value ? (int?)null : Convert.ToInt32(Row["Sequence"]); }
            set { CustomActionHelper.EditCell(Row, "Sequence", value); }
        }

        public CustomActionItem CustomAction
        {
            get
            {
                var table = Row.Table.Msi.Tables["CustomAction"];
                var row = table == null ? null : table.Rows.GetByKeys(Action);
                return row == null ? null : new CustomActionItem(row);
            }
        }

        public bool HasCustomAction
        {
            get { return CustomAction != null; }
        }

        /// <summary>
        /// Items of one row are equal, so a list read again keeps its selection.
        /// </summary>
        public override bool Equals(object obj)
        {
            var item = obj as SequenceItem;
            return item != null && item.Row == Row;
        }

        public override int GetHashCode()
        {
            return Row.GetHashCode();
        }

        public override string ToString()
        {
            return Action;
        }
    }

    /// <summary>
    /// A row of the CustomAction table; setting a value writes the cell through the history.
    /// </summary>
    public class CustomActionItem
    {
        public CustomActionItem(MsiRow row)
        {
            Row = row;
        }

        public MsiRow Row { get; private set; }

        public string Name
        {
            get { return Row["Action"].ToString(); }
        }

        public int Type
        {
            get { return Convert.ToInt32(Row["Type"]); }
            set { CustomActionHelper.EditCell(Row, "Type", value); }
        }

        public string Source
        {
            get { return Row["Source"].ToString(); }
            set { CustomActionHelper.EditCell(Row, "Source", value); }
        }

        public string Target
        {
            get { return Row["Target"].ToString(); }
            set { CustomActionHelper.EditCell(Row, "Target", value); }
        }
    }

    /// <summary>
    /// A word offered while a sequence condition is typed: a property of the package or an
    /// operator of the condition syntax.
    /// </summary>
    public class SequenceComboBoxItem
    {
        public SequenceComboBoxItem(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }

        public override string ToString()
        {
            return Text;
        }
    }
}
