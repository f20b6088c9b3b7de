using System;
using System.IO;
using System.Linq;
using System.Threading;
using GaltaVan.NetMemProfiler.ViewModels;
using GaltaVan.Profiler.Remote.Client;
using Xunit;

namespace GaltaVan.Tests.ViewModels
{
    // The remote file browser dialog browsing through a file browser service (here the local one):
    // opening a folder lists it with the filter's pattern, opening a file chooses it and accepts.
    public class RemoteFileBrowserViewModelTests
    {
        [Fact]
        public void OpenFolder_ListsFilteredFiles_AndOpenFile_ChoosesIt()
        {
            // A unique temporary folder, so runs cannot collide. It is removed in the finally
            // block.
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string sub = Path.Combine(root, "sub");
            Directory.CreateDirectory(sub);
            File.WriteAllText(Path.Combine(sub, "a.exe"), "");
            File.WriteAllText(Path.Combine(sub, "b.txt"), "");
            try
            {
                var vm = RemoteFileBrowserViewModel.Create(new LocalFileBrowserService());
                // The pattern after the bar, *.exe, filters the file listing, so b.txt must not
                // appear.
                vm.Filter = "Programs (*.exe)|*.exe";
                vm.CurrentFolder = root;
                // The folder is listed asynchronously, so the test polls instead of asserting at
                // once.
                WaitFor(() => vm.Folders != null && vm.Folders.Any(f => f.Name == "sub"));

                vm.Open(vm.Folders.Single(f => f.Name == "sub"));
                WaitFor(() => vm.Files != null && vm.Files.Length > 0);
                Assert.Equal(new[] { "a.exe" }, vm.Files.Select(f => f.Name));

                vm.Open(vm.Files[0]);
                Assert.Equal(Path.Combine(sub, "a.exe"), vm.SelectedFilePath);
                Assert.True(vm.DialogResult);

                // Up returns to the parent of the folder last opened.
                vm.Up();
                Assert.Equal(root, vm.CurrentFolder);
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// Polls every 50 ms for at most 100 tries, about 5 seconds. The final check makes a
        /// timeout fail the test.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }
    }
}
