/*
 * Bit flags that combine with |, for example Modal | SynchronousWait = 0x0022. Default (0) sets no
 * flag.
 */
using System;

namespace GaltaVan.Threading
{
    [Flags]
    public enum WaitBehavior
    {
        Default = 0,
        ShowAvailableCancel = 0x0001,
        Modal = 0x0002,
        AlwaysShowCancel = 0x0004,
        AlwaysEnableCancel = 0x0008,
        AllowLimitedUi = 0x0010,
        SynchronousWait = 0x0020,
    }    
}
