using System;

namespace GaltaVan.Profiler
{
    /// <summary>
    /// Where a status message belongs: the general status, the filtering status, and whether an
    /// operation is running for it.
    /// </summary>
    [Flags]
    public enum StatusVisibility
    {
        General = 1,
        OperationActive = 2,
        Filtering = 4
    }
}
