using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Analysis;
using GaltaVan.Profiler.Runtime;
using GaltaVan.Threading;
using Xunit;
using Data = GaltaVan.NetMemProfiler.Core.Serialization;

namespace GaltaVan.Tests.Engine
{
    /// <summary>
    /// Ignore rules are stored with the default ignored issues, a project or a session: each
    /// criteria of a rule must read back as it was written.
    /// </summary>
    public class IgnoreRuleCriteriaTests
    {
        private sealed class Session : ProfilerSession
        {
            private ProfiledProcess process;

            public override ProfiledProcess PrimaryProcess
            {
                get { return this.process ?? (this.process = new ProfiledProcess(this, new ProcessHeader(new Data.ProcessHeader(), true))); }
            }
        }

        /// <summary>
        /// A class type in the "App" namespace, so Holder is named "App.Holder" in the root path
        /// rule.
        /// </summary>
        private sealed class TestType : ManagedType
        {
            internal TestType(uint id, string name)
                : base(new ManagedTypeId(id), "App", name, true, CorElementType.CLASS, true)
            {
            }
        }

        private static readonly AnalysisIssueId RootPathIssueId = new AnalysisIssueId("Test.RootPathRule");

        /// <summary>
        /// Registers the test issue id before any test of this class runs, so rules and
        /// AnalysisResult can refer to it.
        /// </summary>
        static IgnoreRuleCriteriaTests()
        {
            AnalysisIssueManager.RegisterIssue(new AnalysisIssue(RootPathIssueId, AnalysisInfoLevel.Warning, 1, new CountedText("Test instance", "Test instances"),
                new AnalysisIssueDescription("One type is affected.", "{0} types are affected."),
                new AnalysisIssueDescription("This {0} has one affected instance.", "This {0} has {1} affected instances.", false),
                new AnalysisIssueDescription("This instance is affected.", false),
                true));
        }

        // A static field holds a Holder whose fields first and second hold the leaves 2 and 3:
        // a rule for the path static field -> Holder.first ignores the issue of leaf 2 only.
        [Fact]
        public async Task RootPathRuleIgnoresTheInstancesHeldThroughThatPath()
        {
            var session = new Session();
            var runtime = new ManagedRuntime(new Version(4, 0));
            var holder = new RuntimeType(runtime, new RuntimeTypeId(1), new TestType(1, "Holder"), null);
            var leaf = new RuntimeType(runtime, new RuntimeTypeId(2), new TestType(2, "Leaf"), null);
            holder.AddField(new TypeField(1, holder, "first", FieldAttributes.Private, 0, CorElementType.CLASS, leaf, false, false));
            holder.AddField(new TypeField(2, holder, "second", FieldAttributes.Private, 0, CorElementType.CLASS, leaf, false, false));
            // The static field is declared on Leaf, but its value is a Holder.
            var staticField = new TypeField(3, leaf, "s_holder", FieldAttributes.Static, 0, CorElementType.CLASS, holder, false, false);
            var instances = new InstanceSnapshot();
            // Holder 1 references leaf 2 and then leaf 3, matching its fields first and second.
            instances.AddInstance(new TypeInstanceId(1), holder, 16, InstanceState.Reachable, null, 0, new TypeInstanceId(2), new TypeInstanceId(3));
            instances.AddInstance(new TypeInstanceId(2), leaf, 12, InstanceState.Reachable, null, 0);
            instances.AddInstance(new TypeInstanceId(3), leaf, 12, InstanceState.Reachable, null, 0);
            instances.AddRoot(new TypeInstanceId(1), new StaticRootReferrer(staticField, null));
            var comparison = new ProfilerComparison(new EventInvoker((SynchronizationContext)null));
            comparison.PrimarySession = session;
            await comparison.CompareSnapshotsAsync(
                new SnapshotHeader(session, 1, "#1", SnapshotCollection.FullGC).AddProcess(ProfilerSession.MainProcessId, instances),
                ProcessSnapshotHeader.Empty, new OpInfoToken(CancellationToken.None));

            // The path names the Holder type by its namespace-qualified name and its field first.
            // Its root is the same static field that holds instance 1.
            var path = new IgnoreRootPath(new[] { new IgnoreRootPathEntry("App.Holder", new[] { "first" }) }, new IgnoreRoot(new StaticRootReferrer(staticField, null), false));
            var rules = new IgnoredIssuesCollection { new IgnoredIssue(RootPathIssueId, new IssueCriteria[] { new RootPathsIssueCriteria(new[] { path }, false) }, false) };
            var result = new AnalysisResult(comparison);
            result.SetIgnoredIssues(new[] { rules }, false);

            // AddInstanceIssue returns false when a rule ignores the instance: leaf 2 is held
            // through first. It returns true when the issue is added: leaf 3 is held only through
            // second.
            Assert.False(result.AddInstanceIssue(RootPathIssueId, new TypeInstanceId(2)));
            Assert.True(result.AddInstanceIssue(RootPathIssueId, new TypeInstanceId(3)));
        }

        [Fact]
        public void StoredRulesReadBackWithTheirCriteria()
        {
            var types = new TypesIssueCriteria(new[] { TypeName.FromReflectionTypeName("System.String") }, false);
            // One frame of the call stack is an empty string; it must still read back to the same
            // criteria text.
            var callStacks = new CallStacksIssueCriteria(new[] { new NamedCallStack(new[] { "A.B.M()", "" }) }, true, true);
            var stored = new IgnoredIssuesCollection
            {
                new IgnoredIssue(new AnalysisIssueId("Test.Combined"), new IssueCriteria[] { new CombinedIssueCriteria(types, callStacks, null) }, true),
                new IgnoredIssue(new AnalysisIssueId("Test.Instances"), new IssueCriteria[] { new InstanceIssueCriteria(new[] { new TypeInstanceId(5), new TypeInstanceId(9) }) }, false),
            };

            var text = new StringBuilder();
            // The collection writes only its content, so it is wrapped in one IgnoredIssues
            // element to give the XML a single root element.
            using (XmlWriter writer = XmlWriter.Create(text))
            {
                writer.WriteStartElement("IgnoredIssues");
                ((IXmlSerializable)stored).WriteXml(writer);
                writer.WriteEndElement();
            }
            var read = new IgnoredIssuesCollection();
            using (XmlReader reader = XmlReader.Create(new StringReader(text.ToString())))
            {
                // Moves the reader past the declaration onto that wrapping element before ReadXml.
                reader.MoveToContent();
                ((IXmlSerializable)read).ReadXml(reader);
            }

            Assert.Equal(2, read.Count);
            // The true passed for the first rule reads back as IsRuntimeIssue.
            Assert.True(read[0].IsRuntimeIssue);
            Assert.IsType<CombinedIssueCriteria>(read[0].Criterias[0]);
            // The rules are compared by their invariant-culture long criteria text, so the current
            // culture cannot change the outcome.
            for (int i = 0; i < 2; i++)
                Assert.Equal(stored[i].GetLongCriteriaText(CultureInfo.InvariantCulture), read[i].GetLongCriteriaText(CultureInfo.InvariantCulture));
        }
    }
}
