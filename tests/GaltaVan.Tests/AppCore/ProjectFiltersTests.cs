using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.Memory.Filters;
using Xunit;
using Data = GaltaVan.NetMemProfiler.Core.Serialization;

namespace GaltaVan.Tests.AppCore
{
    /// <summary>
    /// The filters a project keeps (ManageFiltersPresenter's project storage) are saved in the
    /// project file and offered again when it is opened.
    /// </summary>
    public class ProjectFiltersTests
    {
        [Fact]
        public void SavedProjectFilterIsReadBack()
        {
            string folder = Path.Combine(Path.GetTempPath(), "appcore-project-filters");
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "App.prfproj");
            // An empty project is serialized, so the project starts with no filters.
            using (var stream = File.Create(path))
                new XmlSerializer(typeof(Data.ProfilerProject)).Serialize(stream, new Data.ProfilerProject());

            var project = new ProfilerProject(path);
            Assert.Empty(project.Filters);
            project.Filters.Add(new GenerationFilterDefinition(2) { Name = "Gen 2" });
            Assert.True(project.IsModified);
            project.Save(path);

            var saved = new ProfilerProject(path);
            var filter = Assert.IsType<GenerationFilterDefinition>(saved.Filters.Single());
            Assert.Equal(new GenerationFilterDefinition(2), filter);
            Assert.Equal("Gen 2", filter.Name);
            Assert.False(saved.IsModified);
        }

        [Fact]
        public void AProjectSavedWithFiltersLedByOneWithNoSettingsOpensInANewRunWithEachFilter()
        {
            // A random name keeps runs from reading one another's file.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".prfproj");
            using (var stream = File.Create(path))
                new XmlSerializer(typeof(Data.ProfilerProject)).Serialize(stream, new Data.ProfilerProject());
            var project = new ProfilerProject(path);
            project.Filters.Add(new DisposedInstancesFilterDefinition());
            project.Filters.Add(new GenerationFilterDefinition(2) { Name = "Old" });
            project.Save(path);

            // NewRun.Call reads the project in a fresh run, where no filter has been read yet. The
            // first filter has no settings of its own, and both filters must still come back in
            // order.
            Assert.Equal(new[] { "Disposed instances", "Old" }, NewRun.Call(OpenProjectFilters, path));
            File.Delete(path);
        }

        /// <summary>
        /// This runs inside NewRun. Its input and output pass through AppDomain data, and the
        /// output is plain name strings.
        /// </summary>
        private static void OpenProjectFilters()
        {
            var project = new ProfilerProject((string)AppDomain.CurrentDomain.GetData("path"));
            AppDomain.CurrentDomain.SetData("result", project.Filters.Select(f => f.Name).ToArray());
        }
    }
}
