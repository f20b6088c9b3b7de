using System.IO;
using System.Linq;
using System.Xml.Serialization;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory.Analysis;
using Xunit;
using Data = GaltaVan.NetMemProfiler.Core.Serialization;

namespace GaltaVan.Tests.AppCore
{
    /// <summary>
    /// The ignore rules a project keeps (IgnoredIssuesPresenter's project storage) are saved in the
    /// project file and applied again when it is opened.
    /// </summary>
    public class ProjectIgnoredIssuesTests
    {
        /// <summary>
        /// Only the primary process is overridden. It is set after construction because
        /// ProfiledProcess needs the session.
        /// </summary>
        private sealed class Session : ProfilerSession
        {
            internal ProfiledProcess Process;

            public override ProfiledProcess PrimaryProcess => Process;
        }

        /// <summary>
        /// A type with a fixed id, namespace and name lets type criteria be checked without a
        /// profiled process.
        /// </summary>
        private sealed class TestType : ManagedType
        {
            internal TestType(uint id, string ns, string name)
                : base(new ManagedTypeId(id), ns, name, true, CorElementType.CLASS, true)
            {
            }
        }

        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(Data.ProfilerProject));

        /// <summary>
        /// All files go into one shared folder. A file with the same name is overwritten.
        /// </summary>
        private static string NewProjectFile(string name, Data.ProfilerProject data)
        {
            string folder = Path.Combine(Path.GetTempPath(), "appcore-project-ignored");
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            using (var stream = File.Create(path))
                serializer.Serialize(stream, data);
            return path;
        }

        [Fact]
        public void SavedProjectRuleIsReadBackAndStillMatches()
        {
            string path = NewProjectFile("Rules.prfproj", new Data.ProfilerProject());
            var form = new TestType(1, "App", "Form");
            var project = new ProfilerProject(path);
            project.IgnoredIssues.Add(new IgnoredIssue(new AnalysisIssueId("Test.Types"),
                new IssueCriteria[] { new TypesIssueCriteria(new[] { form.TypeName }, false) }, false));
            Assert.True(project.IsModified);
            project.Save(path);

            var saved = new ProfilerProject(path);
            IgnoredIssue rule = saved.IgnoredIssues.Single();
            Assert.Equal(new AnalysisIssueId("Test.Types"), rule.IssueId);
            ICriteriaEvaluator evaluator = rule.Criterias.Single().CreateCriteriaEvaluator(null);
            var session = new Session();
            session.Process = new ProfiledProcess(session, new ProcessHeader(new Data.ProcessHeader(), true));
            var source = new IssueSource(session.Process, null);
            // One source is reinitialised for each type checked.
            source.Init(form, CallStackId.Empty);
            Assert.True(evaluator.IsCriteriaMet(source));
            source.Init(new TestType(2, "App", "Button"), CallStackId.Empty);
            // Button shares Form's namespace but does not match, so the rule matches the type name
            // and not the namespace.
            Assert.False(evaluator.IsCriteriaMet(source));
            // Reading the project and evaluating its rules leaves it unmodified.
            Assert.False(saved.IsModified);
        }

        // A rule with root path criteria loads into the project's rules and is saved as it was
        // read. A rule with criteria the model lacks (types and call stacks) is not applied as one
        // without criteria (which would ignore every instance), and is written back as it was read.
        [Fact]
        public void RootPathRuleLoadsAndARuleTheModelCannotHoldIsWrittenBackAsRead()
        {
            var root = new Data.StaticFieldRoot { Type = "App.Cache", Field = "items", Flags = 0 };
            var entry = new Data.IgnoreRootPathEntry { Type = "App.Cache", Fields = new[] { "items" } };
            string path = NewProjectFile("RootPaths.prfproj", new Data.ProfilerProject
            {
                IgnoredIssues = new Data.IgnoredIssuesCollection
                {
                    IgnoredIssues = new[]
                    {
                        new Data.IgnoredIssue
                        {
                            IssueId = "Test.RootPaths",
                            Criterias = new Data.IssueCriteria[] { new Data.RootPathsIssueCriteria { RootPaths = new[] { new Data.IgnoreRootPath { Entries = new[] { entry }, Root = root } }, IncludeAllInstantiations = true } }
                        },
                        new Data.IgnoredIssue
                        {
                            IssueId = "Test.Unknown",
                            Criterias = new Data.IssueCriteria[] { new Data.TypesAndCallStacksIssueCriteria { Types = new[] { "App.Cache" } } }
                        }
                    }
                }
            });

            var project = new ProfilerProject(path);
            // Only the root path rule becomes a model rule. The rule with types and call stacks
            // criteria is not among IgnoredIssues.
            Assert.IsType<RootPathsIssueCriteria>(project.IgnoredIssues.Single().Criterias.Single());
            project.Save(path);

            Data.ProfilerProject data;
            using (var stream = File.OpenRead(path))
                data = (Data.ProfilerProject)serializer.Deserialize(stream);
            // Both rules are written back, in the order they were read.
            Assert.Equal(new[] { "Test.RootPaths", "Test.Unknown" }, data.IgnoredIssues.IgnoredIssues.Select(i => i.IssueId));
            var criteria = Assert.IsType<Data.RootPathsIssueCriteria>(data.IgnoredIssues.IgnoredIssues[0].Criterias.Single());
            Assert.True(criteria.IncludeAllInstantiations);
            Data.IgnoreRootPath rootPath = criteria.RootPaths.Single();
            Assert.Equal("items", rootPath.Entries.Single().Fields.Single());
            Assert.Equal("items", Assert.IsType<Data.StaticFieldRoot>(rootPath.Root).Field);
            // The rule the model could not hold keeps its own criteria type.
            Assert.IsType<Data.TypesAndCallStacksIssueCriteria>(data.IgnoredIssues.IgnoredIssues[1].Criterias.Single());
        }

        // In the ignored issues dialog a rule whose issue this version doesn't know (stored by
        // another version) can still be switched to a runtime rule.
        [Fact]
        public void RuleOfAnUnknownIssueCanBeMadeARuntimeRule()
        {
            var rules = new IgnoredIssuesCollection();
            rules.Add(new IgnoredIssue(new AnalysisIssueId("Test.Unknown"), new IssueCriteria[0], false));
            // The storage item wraps the rules as project storage, as the ignored issues dialog
            // shows them.
            var storage = new GaltaVan.NetMemProfiler.ViewModels.IgnoredIssuesStorageItem("Project", ProfilerStorageType.Project, rules);
            var item = (GaltaVan.NetMemProfiler.ViewModels.IgnoredIssueItem)storage.GetIgnoreIssueItems(true).Single();
            // The issue id is not known, so there is no issue object, only the stored rule.
            Assert.Null(item.Issue);

            item.IsRuntimeIssue = true;

            Assert.True(item.IgnoredIssue.IsRuntimeIssue);
            // Switching to a runtime rule keeps the unknown issue id.
            Assert.Equal(new AnalysisIssueId("Test.Unknown"), item.IgnoredIssue.IssueId);
        }
    }
}
