/*
 * Each test builds its issues, found issues or sources directly and checks one rule through the
 * public API. AnalysisIssueManager is reached through static calls and remembers what was
 * registered, so the ids used here should stay unique to this test class.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using Xunit;

namespace GaltaVan.Tests.Engine
{
    /// <summary>
    /// The rules the automatic analysis reports its issues by: the issue catalogue, the order of
    /// issues, the text of a found issue at each detail level, and merging issue sources.
    /// </summary>
    public class AnalysisIssueRulesTests
    {
        /// <summary>
        /// Builds an issue whose texts carry placeholders: the summary text takes the type count as
        /// {0}, the per-level text takes the level's word as {0} and the count as {1}, and the
        /// title and these texts each have a singular and a plural form chosen by the count.
        /// </summary>
        private static AnalysisIssue CreateIssue(string id, AnalysisInfoLevel level, int priority)
        {
            return new AnalysisIssue(new AnalysisIssueId(id), level, priority, new CountedText("Test instance", "Test instances"),
                new AnalysisIssueDescription("One type is affected.", "{0} types are affected."),
                new AnalysisIssueDescription("This {0} has one affected instance.", "This {0} has {1} affected instances.", false),
                new AnalysisIssueDescription("This instance is affected.", false),
                true);
        }

        [Fact]
        public void CatalogueHoldsOneIssuePerIdAndKnowsNoOthers()
        {
            AnalysisIssue issue = CreateIssue("Test.Catalogue", AnalysisInfoLevel.Information, 10);
            AnalysisIssueManager.RegisterIssue(issue);

            Assert.Same(issue, AnalysisIssueManager.GetIssue(new AnalysisIssueId("Test.Catalogue")));
            // A second registration under the same id is refused even though its level and
            // priority differ.
            Assert.Throws<ArgumentException>(() => AnalysisIssueManager.RegisterIssue(CreateIssue("Test.Catalogue", AnalysisInfoLevel.Warning, 1)));
            // An ignore rule of an issue this version doesn't have finds nothing.
            Assert.Null(AnalysisIssueManager.GetIssue(new AnalysisIssueId("Test.Unknown")));
        }

        [Fact]
        public void IssuesAreOrderedByLevelThenPriority()
        {
            var issues = new List<AnalysisIssue>
            {
                CreateIssue("Test.A", AnalysisInfoLevel.Information, 90),
                CreateIssue("Test.B", AnalysisInfoLevel.Suggestion, 10),
                CreateIssue("Test.C", AnalysisInfoLevel.Information, 50),
            };

            // Level comes first, so both Information issues precede the Suggestion one; within
            // Information the lower priority, 50, sorts before 90, giving C, A, B.
            issues.Sort(AnalysisIssue.CompareIssues);

            Assert.Equal(new[] { "Test.C", "Test.A", "Test.B" }, issues.ConvertAll(i => i.IssueId.ToString()));
        }

        [Fact]
        public void FoundIssueTextFollowsDetailsLevelAndCount()
        {
            AnalysisIssue issue = CreateIssue("Test.Text", AnalysisInfoLevel.Warning, 1);
            CultureInfo culture = CultureInfo.InvariantCulture;

            // The count argument picks the text form: 3 gives the plural summary, 1 the singular
            // type text and 4 the plural filter text.
            var summary = new FoundAnalysisIssue(IssueDetailsLevel.Summary, null, issue, null, null, 3, null);
            var type = new FoundAnalysisIssue(IssueDetailsLevel.Type, null, issue, null, null, 1, null);
            var filter = new FoundAnalysisIssue(IssueDetailsLevel.Filter, null, issue, null, null, 4, null);
            var instance = new FoundAnalysisIssue(IssueDetailsLevel.Instance, null, issue, null, null, 1, null);

            Assert.Equal("3 types are affected.", issue.GetText(summary, null, null, culture).Text);
            Assert.Equal("This type has one affected instance.", issue.GetText(type, null, null, culture).Text);
            Assert.Equal("This filter has 4 affected instances.", issue.GetText(filter, null, null, culture).Text);
            Assert.Equal("This instance is affected.", issue.GetText(instance, null, null, culture).Text);
            // Title also follows the count: the instance-level issue has count 1 and gets the
            // singular title, the summary with 3 the plural one.
            Assert.Equal("Test instance", instance.Title);
            Assert.Equal("Test instances", summary.Title);
        }

        [Fact]
        public void CombinedSourcesHoldEachInstanceOnceAndNoEmptyInstance()
        {
            // Instance 7 is in both sources but must appear once after combining.
            var first = new CombinedIssueSource(null, default(GaltaVan.Profiler.CallStackId), new TypeInstanceId(7));
            var second = new CombinedIssueSource(new GaltaVan.Metadata.Managed.ManagedType[0], null,
                new[] { new TypeInstanceId(7), new TypeInstanceId(9) });

            CombinedIssueSource combined = first.Combine(second);

            // The ids are sorted before comparing, so the test doesn't depend on the order
            // TypeInstanceIds yields them in.
            List<uint> ids = new List<TypeInstanceId>(combined.TypeInstanceIds).ConvertAll(i => i.ToValue());
            ids.Sort();
            Assert.Equal(new uint[] { 7, 9 }, ids);
            // An empty instance id adds nothing to the source.
            Assert.Empty(new CombinedIssueSource(null, default(GaltaVan.Profiler.CallStackId), TypeInstanceId.Empty).TypeInstanceIds);
            Assert.Same(first, first.Combine(null));
        }

        [Fact]
        public void ABuilderListsTheCallStacksAppendedToIt()
        {
            var builder = new CombinedIssueSourceBuilder();
            builder.Append(new GaltaVan.Profiler.CallStackId(5));
            builder.Append(new CombinedIssueSource(new[] { new GaltaVan.Profiler.CallStackId(5), new GaltaVan.Profiler.CallStackId(6) }));

            // Call stack 5 is appended twice, directly and through the source, yet counts once, so
            // the builder keeps each call stack only once.
            Assert.Equal(2, builder.callStacks.Count);
        }

        [Fact]
        public void ACollectorListsTheCallStacksAddedToIt()
        {
            var collector = new A.IssueSourceCollector();
            collector.AddCallStack(new GaltaVan.Profiler.CallStackId(5));
            collector.AddSource(new CombinedIssueSource(new[] { new GaltaVan.Profiler.CallStackId(5), new GaltaVan.Profiler.CallStackId(6) }));

            // Same rule as the builder: the repeated call stack 5 is held once.
            Assert.Equal(2, collector.CallStacks.Count);
        }
    }
}
