using GaltaVan.NetMemProfiler.VsIntegration;

namespace GaltaVan.Profiler.VsIntegration.OutOfProc
{
    /// <summary>
    /// Ids of the session window's commands in the package's command set, as the host sends them
    /// to the out-of-process window. Where the package has the command, the id is its id.
    /// </summary>
    internal static class OutOfProcWindowCommands
    {
        internal const int
            StartProfiling = (int)PkgCmdIDList.IDC_START,
            StopProfiling = (int)PkgCmdIDList.IDC_STOP,
            ShowMemoryLeaks = (int)PkgCmdIDList.IDC_SHOW_MEMLEAKS,
            ShowPerSec = (int)PkgCmdIDList.IDC_SHOW_PERSEC,
            ShowPercent = (int)PkgCmdIDList.IDC_SHOW_PERCENT,
            BrowseBack = (int)PkgCmdIDList.IDC_DETAILS_BACK,
            BrowseForward = (int)PkgCmdIDList.IDC_DETAILS_FORWARD,
            IgnoreFrameworkIssues = (int)PkgCmdIDList.IDC_IGNORE_RUNTIME_ISSUES,
            CollectPeakSnapshot = (int)PkgCmdIDList.IDC_COLLECT_PEAK_SNAPSHOT,
            ResetPeakSnapshot = (int)PkgCmdIDList.IDC_RESET_PEAK_SNAPSHOT,
            TrackPeakSnapshot = (int)PkgCmdIDList.IDC_TRACK_PEAK_SNAPSHOTS,
            ManageFilters = (int)PkgCmdIDList.IDC_MANAGE_FILTERS,
            OnlyDetectTrivialDuplicates = (int)PkgCmdIDList.cmdidOnlyDetectTrivialDupes,
            AutoDetectAllDuplicates = (int)PkgCmdIDList.cmdidAutoDetectAllDuplicates,
            NoAutoDetectTrivialDuplicates = (int)PkgCmdIDList.cmdidNoAutoDetectTrivialDuplicates,
            DetectDuplicates = (int)PkgCmdIDList.cmdidDetectAllDuplicates,
            ManageSnapshots = 0x2202,
            OnlyNewIssues = 0x2203,
            CancelAnalysis = 0x2204,
            ShowConditionalFormatting = 0x2205,
            UseTotalsConditionalFormatting = 0x2206;
    }
}
