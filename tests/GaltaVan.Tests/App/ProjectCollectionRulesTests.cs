using System.IO;
using System.Xml.Serialization;
using GaltaVan.Profiler;
using Xunit;
using Data = GaltaVan.NetMemProfiler.Core.Serialization;

namespace GaltaVan.Tests.App
{
    /// <summary>
    /// The instance data collection rules that the start takes from a /project file for its session.
    /// </summary>
    public class ProjectCollectionRulesTests
    {
        [Fact]
        public void ProjectRulesAreReadAndAnEditIsSavedBack()
        {
            // A fixed folder; File.Create overwrites the project left by an earlier run.
            string folder = Path.Combine(Path.GetTempPath(), "app-project-rules");
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "App.prfproj");
            using (var stream = File.Create(path))
                new XmlSerializer(typeof(Data.ProfilerProject)).Serialize(stream, new Data.ProfilerProject());

            var project = new ProfilerProject(path);
            Assert.True(project.InstanceDataCollectionRules.CollectInstances);
            Assert.Equal(3, project.InstanceDataCollectionRules.Count);

            project.InstanceDataCollectionRules.CollectInstances = false;
            // Changing a rule marks the project modified.
            Assert.True(project.IsModified);
            project.Save(path);

            var saved = new ProfilerProject(path);
            Assert.False(saved.InstanceDataCollectionRules.CollectInstances);
            // The save keeps the default rules alongside the edited flag.
            Assert.Equal(3, saved.InstanceDataCollectionRules.Count);
        }
    }
}
