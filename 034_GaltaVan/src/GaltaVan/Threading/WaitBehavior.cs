using System;

namespace GaltaVan.Threading
{
    /// <summary>
    /// How an application waits for an operation: which parts of the UI stay usable and whether
    /// cancel is offered.
    /// </summary>
    [Flags]
    public enum WaitBehavior
    {
        Default = 0,
        AlwaysShowCancel = 1,
        AlwaysEnableCancel = 2,
        AllowLimitedUi = 4,
        Modal = 8,
        SynchronousWait = 16,
        UIAccess_ExceptionHandling = 32
    }
}
