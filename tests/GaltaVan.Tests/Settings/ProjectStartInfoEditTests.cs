using System.IO;
using System.Xml.Serialization;
using GaltaVan.NetMemProfiler;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Remote.Client;
using GaltaVan.Profiler.Settings.ViewModels;
using Xunit;
using Data = GaltaVan.NetMemProfiler.Core.Serialization;

namespace GaltaVan.Tests.Settings
{
    /// <summary>
    /// The launch settings page of a project's property pages edits the project's start info in
    /// place; the project then counts as modified, so Save writes it and closing asks to save.
    /// </summary>
    public class ProjectStartInfoEditTests
    {
        [Fact]
        public void EditingTheProgramOnTheLaunchPageModifiesTheProject()
        {
            string folder = Path.Combine(Path.GetTempPath(), "project-start-info-edit");
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "App.prfproj");
            // The project is written to disk first, so ProfilerProject loads it unmodified.
            var data = new Data.ProfilerProject
            {
                StartInfo = new Data.ProfileProcessStartInfo(Data.ProfilingType.WpfBrowserApplication, @"C:\app\App.xbap")
                {
                    Program = @"C:\app\App.xbap"
                }
            };
            using (var stream = File.Create(path))
                new XmlSerializer(typeof(Data.ProfilerProject)).Serialize(stream, data);
            var project = new ProfilerProject(path);

            var sessionFileManager = new SessionFileManager();
            using (var page = LaunchSettingsViewModel.Create(new RemoteProfilingManager(sessionFileManager, new RemoteProfilingConnectionType[0])))
            {
                // The page is handed the project's own StartInfo, and ApplyChanges later writes
                // into that object.
                page.StartInfo = project.StartInfo;
                ((SelectBrowserAppViewModel)page.ProcessSelection).BrowserAppPath = @"C:\app\Other.xbap";
                // Editing the page alone leaves the project untouched; only ApplyChanges writes
                // through.
                Assert.False(project.IsModified);

                // This is applied inside the using block, before the page is disposed.
                page.ApplyChanges();
            }

            Assert.Equal(@"C:\app\Other.xbap", project.StartInfo.ProgramPath);
            // The in-place change must mark the project modified, or Save and the close prompt
            // would ignore it.
            Assert.True(project.IsModified);
            project.Save(path);
            // Reloading from disk shows that Save wrote the new program path.
            Assert.Equal(@"C:\app\Other.xbap", new ProfilerProject(path).StartInfo.ProgramPath);
        }
    }
}
