using System;
using System.IO;
using System.Threading;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using Xunit;

namespace GaltaVan.Tests.AppCore
{
    /// <summary>
    /// What StandaloneProfilerApplication.Start sets up before the application exists: the
    /// folders from the command line and the handling of exceptions that end the start.
    /// </summary>
    public class StartupTests
    {
        [Fact]
        public void CommandLineFoldersReplaceTheDefaults()
        {
            string root = Path.Combine(Path.GetTempPath(), "appcore-folders");
            try
            {
                // The native folder is derived from the base path: with a root of R and true, it
                // is R\x64 (Path.Combine of R and "x64"), and the log folder is R\Logs.
                ProfilerFolders.Init(new[] { "/basepath:" + root, "/appdatapath:" + root }, typeof(ProfilerFolders).Assembly);

                Assert.Equal(root, ProfilerFolders.GetProfilerBasePath());
                Assert.Equal(Path.Combine(root, "x64"), ProfilerFolders.GetNativeBasePath(true));
                Assert.Equal(Path.Combine(root, "Logs"), ProfilerFolders.LogPath);
            }
            finally
            {
                // ProfilerFolders is static, so Init with no arguments restores the defaults;
                // otherwise later tests would see this temporary root.
                ProfilerFolders.Init(null, typeof(ProfilerFolders).Assembly);
            }
        }

        [Fact]
        public void SessionFileNamesExpandTheProjectAndNeverOverwrite()
        {
            string folder = Path.Combine(Path.GetTempPath(), "appcore-sessions");
            Directory.CreateDirectory(folder);
            string first = Path.Combine(folder, "Run Proj.prfsession");
            File.WriteAllText(first, "");
            try
            {
                // %PROJECT% expands to the project name. Because "Run Proj.prfsession" already
                // exists, the first free name gets " (2)" rather than overwriting it.
                Assert.Equal(Path.Combine(folder, "Run Proj (2).prfsession"),
                    A.SessionPathUtilities.CreateSessionPath("Run %PROJECT%", "Proj", folder, null));
            }
            finally
            {
                File.Delete(first);
            }
        }

        [Fact]
        public void UnexpectedExceptionIsRethrownUnlessAHandlerTakesIt()
        {
            Exception handled = null;
            ThreadExceptionEventHandler handler = (s, e) => handled = e.Exception;
            var error = new InvalidOperationException();

            // With no handler subscribed, UnexpectedException returns true, which tells the caller
            // to rethrow.
            Assert.True(ExceptionManager.UnexpectedException(error));
            ExceptionManager.UnhandledException += handler;
            try
            {
                Assert.False(ExceptionManager.UnexpectedException(error));
                Assert.Same(error, handled);
                // An OutOfMemoryException still reports true for rethrow, even while a handler is
                // subscribed.
                Assert.True(ExceptionManager.UnexpectedException(new OutOfMemoryException()));
            }
            finally
            {
                // The event is static; a handler left subscribed would make the first assertion
                // fail in any later test.
                ExceptionManager.UnhandledException -= handler;
            }
        }
    }
}
