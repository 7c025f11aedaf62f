using System;

namespace Docu_Generator.Common
{
    /// <summary>
    /// The outcome of a dialog that asks to close: cancelled or confirmed.
    /// </summary>
    public class EditAnnotationArgs : EventArgs
    {
        public bool IsCancel { get; set; }
    }
}
