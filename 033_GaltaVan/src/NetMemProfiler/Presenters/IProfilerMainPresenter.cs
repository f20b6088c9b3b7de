/*
 * Extends snapshot navigation into the main presenter contract. It exposes the application,
 * session, comparison and analysis result, and a child presenter for each view. It also covers
 * profiler lifecycle operations: starting, stopping, starting a new session, comparing snapshots
 * and preparing to close. Change events let views refresh when the session, compared snapshots,
 * analysis result, available field sets or active status message change. Because it is
 * IDisposable, its owner must dispose it.
 */
using System;

using GaltaVan.Profiler.Memory;

using GaltaVan.NetMemProfiler.ResourceTracker.Presenters;

using GaltaVan.Profiler.Memory.Analysis;
using System.Threading.Tasks;
using GaltaVan.Metadata.Managed;
using System.Collections.Generic;
using GaltaVan.Metadata;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Runtime;
using GaltaVan.NetMemProfiler.RealTime.Presenters;

namespace GaltaVan.NetMemProfiler.Presenters
{
    /// <summary>
    /// Responsible for loading profiling data from the data source and for creating the presentation models used to
    /// show the data.
    /// </summary>
    public interface IProfilerMainPresenter : ISnapshotNavigator, IDisposable
    {
        event EventHandler SessionChanged;

        event EventHandler ComparedSnapshotsChanged;

        event EventHandler AnalysisResultChanged;

        event EventHandler AvailableFieldSetsChanged;

        event EventHandler ActiveStatusMessageChanged;

        ProfilerApplication Application { get; }

        string DisplayName { get; }

        ProfilerComparison Comparison { get; }

        /// <summary>
        /// Nullable, so readers must check for null, for example after AnalysisResultChanged is
        /// raised.
        /// </summary>
        AnalysisResult? AnalysisResult { get; }

        ProfilerPresenterSettings PresenterSettings { get; }

        NameProvider NameProvider { get; }

        /// <summary>
        /// These child presenters are get-only, so the implementation supplies them and callers
        /// cannot assign them.
        /// </summary>
        ITypesAndResourcesPresenter TypesAndResourcesPresenter { get; }

        ITypeDetailsPresenter TypeDetailsPresenter { get; }

        IResourceDetailsPresenter ResourceDetailsPresenter { get; }

        ITypeInstanceDetailsPresenter TypeInstanceDetailsPresenter { get; }

        IResourceInstanceDetailsPresenter ResourceInstanceDetailsPresenter { get; }

        ICallStacksAndMethodsPresenter CallStacksAndMethodsPresenter { get; }

        INativeMemoryPresenter NativeMemoryPresenter { get; }

        IRealTimePresenter RealTimePresenter { get; }

        bool HasActiveTask { get; }

        /// <summary>
        /// Returns true if an snapshot comparison is in progress.
        /// </summary>
        bool IsComparing { get; }

        ITasksPresenter TasksPresenter { get; }

        string ActiveStatusMessage { get; }

        bool DisposeTrackerEnabled { get; }

        bool HasDisposeFieldSet { get; }

        bool HasMemoryLeaks { get; }

        bool HasMemoryLeakFieldSet { get; }

        FieldSet[] GetAvailableFieldSets();

        Task<bool> StartProfilerAsync();

        /// <summary>
        /// Stopping has both a synchronous and a Task-returning form, and both take a ProfilerStop
        /// reason and return a bool; starting exists only in async form.
        /// </summary>
        bool StopProfiler(ProfilerStop stopReason);

        Task<bool> StopProfilerAsync(ProfilerStop stopReason);

        void NewSession();

        /// <summary>
        /// Takes the two snapshot headers to compare and a runtime; the app domain and the
        /// comparison filter may be null.
        /// </summary>
        void BeginCompareSnapshots(ProcessSnapshotHeader selectedSnapshot, ProcessSnapshotHeader comparisonSnapshot, ManagedRuntime runtime, ManagedAppDomain? appDomain, TypeInstancesFilterDefinition? comparisonFilter);

        bool PrepareClose(bool checkModified);

        /// <summary>
        /// Shows memory assertions that failed between a start and stop MemAssertion call pair.
        /// </summary>
        void ShowFailedMemLeakAssertions();

        void EditIgnoredIssue(FoundAnalysisIssue issue);

        ProfilerStatus CreateProfilerStatus();

        ComparedFilterInfo[] GetAvailableComparedFilters();

        void SaveFilter(TypeInstancesFilterDefinition filter);

        void AnalyseFullDuplicates(IEnumerable<ManagedType> types);

        ProfilerSession Session { get; }
    }
}
