using System;

namespace Tordadex.MsiEditor.Wpf.Controls.DataEditors
{
    /// <summary>
    /// defines numeric mode in the MsiTable
    /// </summary>
    public enum NumericMode
    {
        /// <summary>
        /// Underlying values follow declaration order: Hex is 0, Decimal is 1.
        /// </summary>
        Hex,
        Decimal
    }
}
