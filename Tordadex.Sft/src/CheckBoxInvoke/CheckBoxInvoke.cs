using System.Windows.Controls;

namespace Tordadex.Sft.CheckBoxInvoke
{
    /// <summary>
    /// Static hook that the user interface sets so that other code can read a CheckBox's state; it
    /// is null until assigned.
    /// </summary>
    public static class CheckBoxInvoke
    {
        /// <summary>
        /// Returns whether the given CheckBox is checked.
        /// </summary>
        public delegate bool GetChecked(CheckBox cb);
        public static GetChecked GetCheckBoxChecked;
    }
}
