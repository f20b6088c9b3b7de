using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using GaltaVan.Metadata;
using GaltaVan.Metadata.Managed;
using GaltaVan.NetMemProfiler.Presenters;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Runtime;
using GaltaVan.Threading;
using Xunit;
using Data = GaltaVan.NetMemProfiler.Core.Serialization;

namespace GaltaVan.Tests.Presenters
{
    /// <summary>
    /// The rows of the "Types/Resources" list are built from the comparison's compared types.
    /// </summary>
    public class TypesAndResourcesEntryTests
    {
        private sealed class LoadedSession : ProfilerSession
        {
            internal ProfiledProcess Process;

            public override ProfiledProcess PrimaryProcess => this.Process;
        }

        private sealed class NodeType : ManagedType
        {
            internal NodeType() : base(new ManagedTypeId(1), "App", "Node", true, CorElementType.CLASS, true)
            {
                Assembly = new ManagedAssembly(new AssemblyName("App, Version=1.2.0.0"), 1);
            }
        }

        /// <summary>
        /// The issue is registered in the static constructor, so it is registered once for every
        /// test in the class.
        /// </summary>
        private static readonly AnalysisIssueId IssueId = new AnalysisIssueId("Test.TypesAndResources");

        static TypesAndResourcesEntryTests()
        {
            // SeriousWarning is the level that the marked row shows in the last test.
            AnalysisIssueManager.RegisterIssue(new AnalysisIssue(IssueId, AnalysisInfoLevel.SeriousWarning, 1, "Test issue", null, null, null, true));
        }

        private static async Task<(ProfilerComparison, MergedInstanceSetEntry.DataProvider)> CompareAsync()
        {
            var session = new LoadedSession();
            session.Process = new ProfiledProcess(session, new ProcessHeader(new Data.ProcessHeader(), true));
            var type = new RuntimeType(new ManagedRuntime(new Version(4, 0)), new RuntimeTypeId(1), new NodeType(), null);
            var older = new InstanceSnapshot();
            older.AddInstance(new TypeInstanceId(1), type, 16, InstanceState.Reachable, null, 0);
            var newer = new InstanceSnapshot();
            newer.AddInstance(new TypeInstanceId(1), type, 16, InstanceState.Reachable, null, 0);
            newer.AddInstance(new TypeInstanceId(2), type, 24, InstanceState.Reachable, null, 0);
            newer.AddInstance(new TypeInstanceId(3), type, 32, InstanceState.Reachable, null, 0);
            var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
            comparison.PrimarySession = session;
            // Newer snapshot first, then older. Newer holds #1, #2 and #3 (16 + 24 + 32 = 72
            // bytes) and older holds #1 (16 bytes), so the deltas are 2 instances and 56 bytes.
            await comparison.CompareSnapshotsAsync(
                new SnapshotHeader(session, 2, "#2", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, newer),
                new SnapshotHeader(session, 1, "#1", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, older),
                new OpInfoToken(CancellationToken.None));

            var settings = new ProfilerPresenterSettings(new EventInvoker((SynchronizationContext)null), null);
            return (comparison, new MergedInstanceSetEntry.DataProvider(settings, NameProvider.Default, session.Process, 1, false));
        }

        [Fact]
        public async Task AComparedTypeRowShowsItsNameAndCounts()
        {
            (ProfilerComparison comparison, MergedInstanceSetEntry.DataProvider dataProvider) = await CompareAsync();
            var entry = new MergedInstanceSetEntry(Assert.Single(comparison.GetComparedTypes()), dataProvider);

            Assert.Equal(("App", "Node", "App, Version 1.2.0.0"), (entry.NamespaceOrSystem, entry.TypeOrResourceName, entry.AssemblyOrModule));
            Assert.Equal(new int?[] { 3, 2 }, new[] { entry.LiveInstancesCount, entry.DeltaLiveInstancesCount });
            Assert.Equal(new long?[] { 72, 56 }, new[] { entry.LiveBytesCount, entry.DeltaLiveBytesCount });
        }

        /// <summary>
        /// An active filter compared between the snapshots gets a row of its own (as RefreshEntries
        /// lists the main presenter's compared filters), named by the filter.
        /// </summary>
        [Fact]
        public async Task AComparedFilterRowShowsTheCountsOfItsInstances()
        {
            (ProfilerComparison comparison, MergedInstanceSetEntry.DataProvider dataProvider) = await CompareAsync();
            // The filter takes #1 and #2: 2 instances of 40 bytes now. Older holds only #1, so the
            // deltas are 1 instance and 24 bytes.
            var filter = new InstanceSetFilterDefinition(new[] { new TypeInstanceId(1), new TypeInstanceId(2) }, "1 and 2", null);
            await comparison.CompareFiltersAsync(new[] { filter }, new OpInfoToken(CancellationToken.None));
            var entry = new MergedInstanceSetEntry(comparison.GetComparedFilter(filter), dataProvider);

            Assert.Equal((true, "1 and 2"), (entry.IsFilter, entry.FullName));
            Assert.Equal(new int?[] { 2, 1 }, new[] { entry.LiveInstancesCount, entry.DeltaLiveInstancesCount });
            Assert.Equal(new long?[] { 40, 24 }, new[] { entry.LiveBytesCount, entry.DeltaLiveBytesCount });
        }

        /// <summary>
        /// The "Show details" command of the list opens a type or filter row, and names the page
        /// it opens; without a focused row it is disabled.
        /// </summary>
        [Fact]
        public async Task TypeAndFilterRowsOpenTheirDetails()
        {
            (ProfilerComparison comparison, _) = await CompareAsync();
            var filter = new InstanceSetFilterDefinition(new[] { new TypeInstanceId(1) }, "1", null);
            await comparison.CompareFiltersAsync(new[] { filter }, new OpInfoToken(CancellationToken.None));

            Assert.Equal("Show Type Details", TypesAndResourcesPresenter.GetShowDetailsText(Assert.Single(comparison.GetComparedTypes())));
            Assert.Equal("Show Filter Details", TypesAndResourcesPresenter.GetShowDetailsText(comparison.GetComparedFilter(filter)));
            // Without a focused row no text is given, which disables the command.
            Assert.Null(TypesAndResourcesPresenter.GetShowDetailsText(null));
        }

        /// <summary>
        /// A row whose type has no assembly names it by the placeholder text of A.Strings.
        /// </summary>
        [Fact]
        public void AnAssemblyThatIsNotKnownGetsThePlaceholderText()
        {
            // A null assembly gets the placeholder text.
            Assert.Equal("Unknown assembly", GaltaVan.Profiler.Presenters.PresentersCommon.GetAssemblyNameFromAssembly(null));
        }

        /// <summary>
        /// The presenter fills the rows' issue cache from the analysis result's type issues (as
        /// RefreshEntries does), and the row shows the highest level.
        /// </summary>
        [Fact]
        public async Task ATypeWithAnInstanceIssueIsMarkedWithItsLevel()
        {
            (ProfilerComparison comparison, MergedInstanceSetEntry.DataProvider dataProvider) = await CompareAsync();
            var result = new AnalysisResult(comparison);
            // Attaches the issue to #3, so its type gets a type-level issue with a count of 1.
            Assert.True(result.AddInstanceIssue(IssueId, new TypeInstanceId(3)));
            var typeInfo = (ComparedSingleTypeInfo)Assert.Single(comparison.GetComparedTypes());
            var entry = new MergedInstanceSetEntry(typeInfo, dataProvider);
            // The row shows no issue until the presenter's cache is filled.
            Assert.Null(entry.AnalysisIssue);

            FoundAnalysisIssue found = Assert.Single(result.GetTypeIssues(typeInfo.TypeInfo));
            Assert.Equal((IssueDetailsLevel.Type, 1), (found.DetailsLevel, found.Count));
            // The entry already exists when the cache is filled and still shows the issue, so its
            // level is looked up when it is read, not when the entry is built.
            dataProvider.m_cachedTypeIssues.Add(typeInfo.TypeInfo, new CachedAnalysisIssues(new[] { found }));
            Assert.Equal(AnalysisInfoLevel.SeriousWarning, entry.AnalysisIssue);
        }
    }
}
