using Tordadex.MsiEditor.SoftValidation;

namespace Tordadex.MsiEditor
{
    public partial class MsiColumn
    {
        /// <summary>
        /// What the column holds for soft validation; SoftValidationConfig.SetColumnTypes fills it
        /// for the columns of a table.
        /// </summary>
        public ValidationColumnType SoftValidationColumnType { get; set; }
    }
}
