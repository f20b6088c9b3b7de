using System;

namespace GaltaVan.Diagnostics
{
    /// <summary>
    /// Access rights asked for when a process handle is opened (ProcessInfo.GetHandle).
    /// </summary>
    [Flags]
    public enum ProcessRights
    {
        VmRead = 0x0010,
        SetQuota = 0x0100,
        QueryInformation = 0x0400
    }
}
