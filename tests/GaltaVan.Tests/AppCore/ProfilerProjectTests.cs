using System.IO;
using System.Xml.Serialization;
using GaltaVan.Profiler;
using Xunit;
using Data = GaltaVan.NetMemProfiler.Core.Serialization;

namespace GaltaVan.Tests.AppCore
{
    /// <summary>
    /// A project file as the console start (/project) and the project windows read and save it.
    /// </summary>
    public class ProfilerProjectTests
    {
        [Fact]
        public void ProjectFileGivesStartInfoAndSettingsAndSavesThemBack()
        {
            string folder = Path.Combine(Path.GetTempPath(), "appcore-project");
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, "App.prfproj");
            var data = new Data.ProfilerProject
            {
                StartInfo = new Data.ProfileProcessStartInfo(Data.ProfilingType.Application, @"C:\app\App.exe")
                {
                    Program = @"C:\app\App.exe",
                    ProgramArguments = "/fast",
                    AllowedProcesses = Data.AllowedProcess.OnlyStarted
                },
                SessionSettings = new Data.SessionSettings { LoadSymbols = Data.SymbolLoad.WhenViewable }
            };
            // The file is written in its on-disk form with XmlSerializer, so reading it does not
            // depend on ProfilerProject's own save.
            using (var stream = File.Create(path))
                new XmlSerializer(typeof(Data.ProfilerProject)).Serialize(stream, data);

            var project = new ProfilerProject(path);

            Assert.Equal("App", project.NameWithoutExtension);
            Assert.Equal(@"C:\app\App.exe", project.StartInfo.ProgramPath);
            Assert.Equal("/fast", project.StartInfo.ProgramArguments);
            Assert.Equal(AllowedProcess.OnlyStarted, project.StartInfo.AllowedProcesses);
            Assert.Equal(SymbolLoad.WhenViewable, project.Settings.LoadSymbols);
            // A freshly read project is unmodified. Changes after this point must raise the flag.
            Assert.False(project.IsModified);

            // The launch settings page's remote agent is kept in the project file.
            project.ConnectionInfo = new Data.RemoteAgentConnectionInfo { ConnectionName = "lab" };
            // Setting the connection info alone marks the project modified, so it gets saved.
            Assert.True(project.IsModified);
            project.Settings.LoadSymbols = SymbolLoad.Always;
            string copy = Path.Combine(folder, "Copy.prfproj");
            // Saving to another path clears IsModified and moves FilePath to the new file (checked
            // below).
            project.Save(copy);

            var saved = new ProfilerProject(copy);
            Assert.False(project.IsModified);
            Assert.Equal(copy, project.FilePath);
            Assert.Equal(SymbolLoad.Always, saved.Settings.LoadSymbols);
            Assert.Equal("lab", saved.ConnectionInfo.ConnectionName);
            Assert.Equal(AllowedProcess.OnlyStarted, saved.StartInfo.AllowedProcesses);
            Assert.Equal(@"C:\app\App.exe", saved.StartInfo.ProgramPath);
        }
    }
}
