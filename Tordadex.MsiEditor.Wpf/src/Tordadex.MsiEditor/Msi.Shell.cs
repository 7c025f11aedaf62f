using System;

namespace Tordadex.MsiEditor
{
    public partial class Msi
    {
        /// <summary>
        /// For the views' title: the lock of the document's transform changed. The model takes its
        /// lock when the package opens (GeneralConfig.ChangeMutex) and raises no change after.
        /// </summary>
        public event Action IsMstLockedChange;
    }
}
