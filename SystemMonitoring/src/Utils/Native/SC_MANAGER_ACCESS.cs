using System;

namespace SystemMonitoring.Utils.Native
{
    /// <summary>
    /// Flags over uint, so rights can be combined and passed as the DWORD access mask of
    /// OpenSCManager.
    /// </summary>
    [Flags]
    enum SC_MANAGER_ACCESS : uint
    {
        SC_MANAGER_ALL_ACCESS = 0xF003F
    }
}
