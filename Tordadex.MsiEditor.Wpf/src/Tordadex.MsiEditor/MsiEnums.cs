namespace Tordadex.MsiEditor
{
    /// <summary>
    /// State of a row against the package as it was opened or last saved.
    /// </summary>
    public enum MsiRowState
    {
        /// <summary>
        /// Read from the package and not changed since.
        /// </summary>
        Unchanged,

        /// <summary>
        /// A stored row whose cells were changed.
        /// </summary>
        Modified,

        /// <summary>
        /// Added to its table since the package was opened or saved.
        /// </summary>
        Added,

        /// <summary>
        /// Made by MsiTable.NewRow and not yet added to the table.
        /// </summary>
        New,

        /// <summary>
        /// Taken out of its table; adding it again restores it.
        /// </summary>
        Delete,

        /// <summary>
        /// A row a view still shows after it left its table.
        /// </summary>
        Removed,

        /// <summary>
        /// A removed row that is shown and can no longer be edited.
        /// </summary>
        DelAlready,

        /// <summary>
        /// A row whose value an editor marked as wrong (MsiRow.ErrorAvaliable).
        /// </summary>
        Invalid
    }

    /// <summary>
    /// State of a table against the package as it was opened or last saved.
    /// </summary>
    public enum MsiTableState
    {
        Unchanged,
        Changed,
        Added
    }

    /// <summary>
    /// Kind of change that Msi.MsiChanged reports.
    /// </summary>
    public enum MsiChangeType
    {
        /// <summary>
        /// A cell or a row was written.
        /// </summary>
        AfterUpdate,

        /// <summary>
        /// The package was closed.
        /// </summary>
        Clear,

        /// <summary>
        /// The package was opened.
        /// </summary>
        DatabaseOpened,

        /// <summary>
        /// The package file was replaced underneath the model.
        /// </summary>
        DirectFileChange,

        /// <summary>
        /// A change made by an editor for its own use.
        /// </summary>
        InternalData,

        /// <summary>
        /// Every table was read again.
        /// </summary>
        Reload,

        /// <summary>
        /// A row left its table.
        /// </summary>
        RowDeleted,

        /// <summary>
        /// A table was added or dropped.
        /// </summary>
        SchemaUpdated
    }

    /// <summary>
    /// Kind of change that Msi.TableListChanged reports.
    /// </summary>
    public enum TableListChangeType
    {
        Added,
        Removed,
        Updated
    }
}
