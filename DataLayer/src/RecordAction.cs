namespace DataLayer
{
    /// <summary>
    /// What DataHelper.SetData does with a row: Insert, Update and Delete write it, Ignore leaves
    /// the database as it is. None (nothing to write yet) and Add (new, not yet inserted) mark rows
    /// that callers keep before they persist them.
    /// </summary>
    public enum RecordAction
    {
        None,
        Add,
        Insert,
        Update,
        Delete,
        Ignore
    }
}
