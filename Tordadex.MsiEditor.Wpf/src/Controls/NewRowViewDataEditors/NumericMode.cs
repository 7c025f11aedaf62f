using System;

namespace Tordadex.MsiEditor.Wpf.Controls.NewRowViewDataEditors
{
    /// <summary>
    /// defines numeric mode in the NewMsiRowView
    /// </summary>
    public enum NumericMode
    {
        /// <summary>
        /// A separate type from the DataEditors NumericMode with the same members; the two never
        /// convert implicitly.
        /// </summary>
        Hex,
        Decimal
    }
}
