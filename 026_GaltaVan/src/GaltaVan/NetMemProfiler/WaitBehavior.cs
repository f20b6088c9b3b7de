using System;

namespace GaltaVan.NetMemProfiler
{
    /// <summary>
    /// Flags can be combined. For example, ShowAvailableCancel | SynchronousWait gives 0x21.
    /// Default (0) sets none of them.
    /// </summary>
    [Flags]
    public enum WaitBehavior
    {
        Default = 0,
        ShowAvailableCancel = 0x0001,
        AlwaysShowCancel = 0x0004,
        AlwaysEnableCancel = 0x0008,
        AllowLimitedUi = 0x0010,
        SynchronousWait = 0x0020,
    }    
}
