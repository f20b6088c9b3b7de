/*
 * Collects, for one constructed call stack, the compared instance data of every managed type and
 * unmanaged resource whose recorded call stacks match it. GetComparisonCallStackDetails takes the
 * comparison's read lock, checks that the comparison's Version is still the one captured at
 * construction, and loads the process and analysis data into fields. It then runs a managed pass
 * over MK and a resource pass over VK. Each pass groups matching entries by type id or resource
 * id, and the two groups are joined into one array, managed entries first. Progress and
 * cancellation are checked once per entry of either table.
 */
using GaltaVan;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.ComparisonHelpers;
using GaltaVan.Profiler.Memory.ResourceTracker;
using GaltaVan.Threading;
using System.Diagnostics;
using System.Linq;
using System;
using System.Collections.Generic;
using GaltaVan.Profiler.Runtime;
using GaltaVan.Metadata.Managed;

namespace A
{
    /// <summary>
    /// Retrieves the compared call stack details of a comparison.
    /// </summary>
    internal class REG
    {
        #region Internal consts

        internal readonly static object SyncRoot = new object();

        static readonly ILogger Logger = LoggerManager.GetLogger(typeof(REG).FullName);

        /// <summary>
        /// Separate named logger; the resource pass writes its timing here.
        /// </summary>
        static readonly ILogger PerformanceLogger = LoggerManager.GetLogger(
            "$Performance.GaltaVan.Profiler.Memory.ComparisonHelpers.CallStackDetailsRetriever");

        #endregion

        #region Private fields

        readonly ProfilerComparison m_Comparison;

        /// <summary>
        /// Comparison Version captured at setup. It is compared by reference under the read lock to
        /// detect a comparison that changed in the meantime.
        /// </summary>
        object m_Version;

        GaltaVan.Threading.OpInfoToken m_OpInfoToken;

        /// <summary>
        /// The captured process object.
        /// </summary>
        ProfiledProcess m_Process;

        IC m_SnapshotAnalysisData;

        IC m_ComparisonSnapshotAnalysisData;

        ConstructedCallStack m_CallStack;

        /// <summary>
        /// The number of instances in the top callstack.
        /// </summary>
        int m_TopStackInstanceCount;

        FunctionVisibilityLevel m_VisibilityLevel;

        #endregion

        #region Construction

        /// <summary>
        /// Only callStack is null-checked. The process and analysis data are not read here but
        /// loaded later under the comparison's read lock.
        /// </summary>
        internal REG(ProfilerComparison comparison, object version, ConstructedCallStack callStack, 
            int topStackInstanceCount, FunctionVisibilityLevel level, OpInfoToken opInfoToken)
        {
            if (callStack == null)
                throw new ArgumentNullException(nameof(callStack));

            this.m_Comparison = comparison;
            this.m_Version = version;

            this.m_OpInfoToken = opInfoToken;

            this.m_CallStack = callStack;
            this.m_TopStackInstanceCount = topStackInstanceCount;
            this.m_VisibilityLevel = level;
        }
        #endregion

        #region Internal methods

        /// <summary>
        /// Entry point. The private passes read the fields set here, so they must run only from
        /// this method and inside the lock.
        /// </summary>
        internal ComparedInstanceSetCallStack[] GetComparisonCallStackDetails()
        {
            m_Comparison.EnterRead();
            try
            {
                // Version is typed object, so != is a reference comparison; any other Version
                // object makes the call throw InvalidOperationException.
                if (this.m_Comparison.Version != this.m_Version)
                {
                    throw new InvalidOperationException("Comparison has changed since operation started.");
                }

                this.m_Process = m_Comparison.PrimaryProcess;
                this.m_SnapshotAnalysisData = m_Comparison.BK;
                this.m_ComparisonSnapshotAnalysisData = m_Comparison.RK;
                ConstructedCallStack callStack = this.m_CallStack;

                // Expected progress counts every MK and VK entry, matched or not, because both
                // loops increase progress before filtering. Example: 40 managed and 10 resource
                // entries give a total of 50.
                this.m_OpInfoToken.SetExpectedTotalProgress(this.m_Comparison.MK.Count + this.m_Comparison.VK.Count);

                Dictionary<ManagedTypeId, GaltaVan.Profiler.Memory.ComparedInstanceSetCallStack> managedResult =
                    GetTypeCallStackDetails(callStack, m_VisibilityLevel);
                Dictionary<uint, GaltaVan.Profiler.Memory.ComparedInstanceSetCallStack> resourceResult =
                    GetResourceCallStackDetails(callStack, m_VisibilityLevel);

                // Example: 3 managed types and 2 resources give an array of 5, managed details at
                // indexes 0 to 2 and resource details at 3 and 4. Order within each part follows
                // dictionary enumeration.
                GaltaVan.Profiler.Memory.ComparedInstanceSetCallStack[] combined = new GaltaVan.Profiler.Memory.ComparedInstanceSetCallStack[managedResult.Count + resourceResult.Count];
                managedResult.Values.CopyTo(combined, 0);
                resourceResult.Values.CopyTo(combined, managedResult.Count);

                return combined;
            }
            finally
            {
                // Released in finally, so an exception, including the version check's, still
                // leaves the read lock.
                this.m_Comparison.LeaveRead();
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Gets the managed type callstack details.
        /// </summary>
        /// <param name="surveyCallStack">The survey call stack.</param>
        /// <param name="level">The visibility level.</param>
        /// <returns>The callstack details.</returns>
        Dictionary<ManagedTypeId, GaltaVan.Profiler.Memory.ComparedInstanceSetCallStack> GetTypeCallStackDetails(
            ConstructedCallStack surveyCallStack, FunctionVisibilityLevel level)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            bool isPeakComparison = this.m_Comparison.IsPeakComparison;
            bool trackHeapSamples = this.m_Comparison.PrimarySession.TrackHeapUtilization;

            Dictionary<ManagedTypeId, GaltaVan.Profiler.Memory.ComparedInstanceSetCallStack> result =
                new Dictionary<ManagedTypeId, GaltaVan.Profiler.Memory.ComparedInstanceSetCallStack>();

            // One CallStack is reused for all entries and repointed per key rather than allocated
            // per entry.
            CallStack cs = new CallStack(this.m_Process);
            foreach (KeyValuePair<TypeCallStackKey, CompactComparedInfo> managedItem in this.m_Comparison.MK)
            {
                m_OpInfoToken.IncreaseProgress();
                CheckCancelled();

                var callStackId = managedItem.Key.P;

                // Entries with an empty call stack id are skipped before any match is tried.
                if (callStackId == CallStackId.Empty)
                    continue;

                cs.SetCallStackId(callStackId);

                // Only entries whose call stack the survey stack matches with
                // IncludeAllocations.Direct are kept.
                if (!(surveyCallStack.Matches(cs, IncludeAllocations.Direct)))
                    continue;

                var managedTypeId = managedItem.Key.V;
                CompactComparedInfo compactInfo = managedItem.Value;

                int liveInstanceCount = compactInfo.AllocatedInstancesCount;
                long liveSizeBytes = compactInfo.AllocatedBytesCount;

                int rufnCount = compactInfo.DeltaUndisposedInstancesCount;

                GaltaVan.Profiler.Memory.ComparedInstanceSetCallStack details;
                // Keys pair a call stack with a type, so one type can appear under several
                // matching stacks. The first entry creates the details with DN(true), and each
                // later one goes into the same object through PG. Example: type T under two
                // matching stacks yields one entry with PG called twice.
                if (!result.TryGetValue(managedTypeId, out details))
                {
                    ComparedDataFlag dataFlag = this.m_Comparison.DN(true);
                    details = new ComparedTypeCallStack(
                        surveyCallStack, m_Process.GetManagedType(managedTypeId), 
                        dataFlag);
                    result.Add(managedTypeId, details);
                }

                ((ComparedTypeCallStack)details).PG(compactInfo);
            }

            sw.Stop();

            return result;
        }

        /// <summary>
        /// Gets the resource callstack details.
        /// </summary>
        /// <param name="surveyCallStack">The survey call stack.</param>
        /// <param name="visibilityLevel">The visibility level.</param>
        /// <returns>The callstack details.</returns>
        Dictionary<uint, GaltaVan.Profiler.Memory.ComparedInstanceSetCallStack> GetResourceCallStackDetails(
            ConstructedCallStack surveyCallStack, FunctionVisibilityLevel visibilityLevel)
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();

            Dictionary<uint, GaltaVan.Profiler.Memory.ComparedInstanceSetCallStack> result =
                new Dictionary<uint, GaltaVan.Profiler.Memory.ComparedInstanceSetCallStack>();

            // Each key holds the call stack id P and the unmanaged resource id Q.
            foreach (KeyValuePair<OEG, CompactComparedInfo> item in this.m_Comparison.VK)
            {
                m_OpInfoToken.IncreaseProgress();
                CheckCancelled();

                CallStackId callStackId = item.Key.P;
                // This pass gets the call stack object from the process's MN. An unknown id is
                // logged and skipped but has already been counted in progress.
                var callStack = m_Process.MN(callStackId);
                if (callStack == null)
                {
                    Logger.Error("Unknown callstack with id: " + callStackId);
                    continue;
                }

                if (!(surveyCallStack.Matches(callStack, IncludeAllocations.Direct)))
                    continue;

                CompactComparedInfo compactInfo = item.Value;

                int liveInstanceCount = compactInfo.AllocatedInstancesCount;

                long liveSizeBytes = compactInfo.AllocatedBytesCount;

                uint unmanagedResourceId = item.Key.Q;

                GaltaVan.Profiler.Memory.ComparedInstanceSetCallStack details;
                // Grouped by resource id as in the managed pass. The details take the first
                // matching stack's CallContext and the comparison's CN flag.
                if (!result.TryGetValue(unmanagedResourceId, out details))
                {
                    var dataFlag = this.m_Comparison.CN();
                    details = new ComparedResourceCallStack(surveyCallStack,
                        m_Process.GetUnmanagedResource(unmanagedResourceId),
                        callStack.CallContext, dataFlag);
                    result[unmanagedResourceId] = details;
                }

                // Each matching entry's counts are passed to NG and its call context to WG, so a
                // resource seen under several stacks is updated once per stack.
                details.NG(compactInfo.LiveInstancesCount, 
                    compactInfo.NewLiveInstancesCount, compactInfo.LiveBytesCount, 
                    compactInfo.NewLiveBytesCount, liveInstanceCount, liveSizeBytes);

                ((ComparedResourceCallStack)details).WG(callStack.CallContext);

            }

            sw.Stop();

            // The logged count is the total number of VK entries, not the number that matched.
            PerformanceLogger.Info(string.Format(
                "GetResourceCallStackDetails, snapshot callstacks: {0}, elapsed time: {1}",
                this.m_Comparison.VK.Count, sw.Elapsed));

            return result;
        }

        /// <summary>
        /// Shared cancellation check for both passes, polled once per entry right after progress is
        /// increased.
        /// </summary>
        void CheckCancelled()
        {
            m_OpInfoToken.CheckCancelled();
        }

        #endregion
    }
}
