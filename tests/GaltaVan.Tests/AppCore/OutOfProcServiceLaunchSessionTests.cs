using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GaltaVan.Diagnostics;
using GaltaVan.NetMemProfiler;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Threading;
using Xunit;

namespace GaltaVan.Tests.AppCore
{
    /// <summary>
    /// The console start's launch: what it does with the command line before a session exists.
    /// </summary>
    public class OutOfProcServiceLaunchSessionTests
    {
        [Fact]
        public void ConsoleWithoutProcessAbortsWithArgumentError()
        {
            var callbacks = new Callbacks();
            var launch = new OutOfProcServiceLaunchSession(new SessionFileManager(), callbacks, new Args(new string[0]), LoggerManager.GetLogger("test"), true);

            // The launcher throws if it is ever called, so reaching it would fail the test. The
            // abort has to happen before any session is created.
            var result = launch.LaunchSession((p, s, st, r, c) => throw new InvalidOperationException(), new SessionSettings(), null, true);

            Assert.Equal(SessionLaunchResult.Aborted, result);
            // Exit code 2 marks an argument error. A session that fails to start gives 1 (see the
            // program test), and help gives 0.
            Assert.Equal(2, launch.ExitCode);
            Assert.Equal(new[] { "No process to profile has been specified." }, callbacks.Errors);
        }

        [Fact]
        public void HelpAbortsWithUsageAndNoErrorCode()
        {
            var callbacks = new Callbacks();
            var launch = new OutOfProcServiceLaunchSession(new SessionFileManager(), callbacks, new Args(new[] { "/?" }), LoggerManager.GetLogger("test"), true);

            var result = launch.LaunchSession((p, s, st, r, c) => throw new InvalidOperationException(), new SessionSettings(), null, true);

            Assert.Equal(SessionLaunchResult.Aborted, result);
            Assert.Equal(0, launch.ExitCode);
            // Help still goes through the error callback, with a single empty message, and leaves
            // the exit code at 0.
            Assert.Equal(new[] { string.Empty }, callbacks.Errors);
        }

        [Fact]
        public void ProgramGetsASessionWithTheCommandLineOptionsAndFailsWhenItCannotStart()
        {
            ProfileProcessStartInfo started = null;
            SessionSettings used = null;
            var settings = new SessionSettings { EnableDisposeTracker = true };
            var launch = new OutOfProcServiceLaunchSession(new SessionFileManager(), new Callbacks(), new Args(new[] { "/it:limited", "/pl:low", "/wd:work", "app.exe", "/x" }), LoggerManager.GetLogger("test"), false);

            // Returning null from the launcher counts as a session that could not start. The
            // result is Failed and the exit code is 1.
            var result = launch.LaunchSession((p, s, st, r, c) => { started = s; used = st; return null; }, settings, null, true);

            Assert.Equal(SessionLaunchResult.Failed, result);
            Assert.Equal(1, launch.ExitCode);
            // "app.exe" is the program. "/x" comes after it, so it is passed on as the program's
            // arguments and not read as an option. /wd sets the working directory.
            Assert.Equal(new[] { "app.exe", "/x", "work" }, new[] { started.ProgramPath, started.ProgramArguments, started.WorkingDirectory });
            Assert.Equal(InstanceTracking.Limited, used.InstanceTracking);
            Assert.Equal(ProfilingLevel.Low, used.ProfilingLevel);
            // The passed settings enable the dispose tracker, but the session receives it off.
            // Those settings do not reach the launcher unchanged.
            Assert.False(used.EnableDisposeTracker);
        }

        [Fact]
        public void UsageOptionsReachTheSessionSettings()
        {
            SessionSettings used = null;
            var launch = new OutOfProcServiceLaunchSession(new SessionFileManager(), new Callbacks(),
                new Args(new[] { "/ac:5000", "/cs:3", "/sf:run.prfsession", "/mlp-", "/mlsu-", "/ms:7", "/tt", "app.exe" }), LoggerManager.GetLogger("test"), false);

            launch.LaunchSession((p, s, st, r, c) => { used = st; return null; }, new SessionSettings(), null, true);

            // /ac:5000 turns auto-collection on with an interval of 5000. /cs:3 sets the stop
            // count to 3. The session also gets AutoStopSession on.
            Assert.Equal((true, 5000, 3, true), (used.AutoCollectSnapshots, used.AutoCollectInterval, used.AutoCollectStopCount, used.AutoStopSession));
            // /sf gives the autosave pattern and makes saving the session the end action.
            Assert.Equal(("run.prfsession", SessionEndAction.SaveSession), (used.AutosaveFilePattern, used.SessionEndAction));
            // /ms:7 caps triggered snapshots at 7. With the two leak options turned off, leak
            // actions are still performed but the thread is not halted.
            Assert.Equal((MemoryLeakAction.PerformActions, false, 7), (used.MemLeakAction, used.MemLeakHaltThread, used.MaxTriggeredSnapShots));
            // /tt tracks both app domains and threads.
            Assert.Equal(AppDomainThreadTracking.AppDomainsAndThreads, used.AppDomainThreadTracking);
        }

        [Fact]
        public void AttachAndImportArgumentsGiveTheSessionItsTarget()
        {
            // The test's own process id gives a process that is certainly running for /da to name.
            int self = System.Diagnostics.Process.GetCurrentProcess().Id;
            ProfileProcessStartInfo attached = null, imported = null;
            new OutOfProcServiceLaunchSession(new SessionFileManager(), new Callbacks(), new Args(new[] { "/da", self.ToString() }), LoggerManager.GetLogger("test"), false)
                .LaunchSession((p, s, st, r, c) => { attached = s; return null; }, new SessionSettings(), null, true);
            new OutOfProcServiceLaunchSession(new SessionFileManager(), new Callbacks(), new Args(new[] { "/i", "app.dmp" }), LoggerManager.GetLogger("test"), false)
                .LaunchSession((p, s, st, r, c) => { imported = s; return null; }, new SessionSettings(), null, true);

            // /da attaches without the attach API.
            Assert.Equal((ProfilingType.Attach, self, AttachType.NoAPI), (attached.ProfilingType, attached.ProcessId, attached.AttachType));
            // /i makes this a memory dump import, and the dump path goes into ProgramPath.
            Assert.Equal((ProfilingType.MemoryDumpImport, "app.dmp"), (imported.ProfilingType, imported.ProgramPath));
        }

        [Fact]
        public void ConsoleStartWithoutAValidLicenceStartsNoSession()
        {
            var callbacks = new Callbacks();
            // With the last argument true, a command line that would otherwise launch still stops
            // at the licence check in this environment.
            var launch = new OutOfProcServiceLaunchSession(new SessionFileManager(), callbacks, new Args(new[] { "app.exe" }), LoggerManager.GetLogger("test"), true);

            var result = launch.LaunchSession((p, s, st, r, c) => throw new InvalidOperationException(), new SessionSettings(), null, true);

            Assert.Equal(SessionLaunchResult.Aborted, result);
            Assert.Equal(1, launch.ExitCode);
            Assert.Equal(new[] { "The profiler has no valid licence, so no session can be started." }, callbacks.Errors);
        }

        [Fact]
        public void TrackersBelowFullInstanceTrackingAreAnArgumentError()
        {
            var callbacks = new Callbacks();
            // /dt with /it:limited is rejected before the launcher is called, the same way as a
            // missing program.
            var launch = new OutOfProcServiceLaunchSession(new SessionFileManager(), callbacks, new Args(new[] { "/it:limited", "/dt", "app.exe" }), LoggerManager.GetLogger("test"), true);

            var result = launch.LaunchSession((p, s, st, r, c) => throw new InvalidOperationException(), new SessionSettings(), null, true);

            Assert.Equal(SessionLaunchResult.Aborted, result);
            Assert.Equal(2, launch.ExitCode);
            Assert.Equal(new[] { "The dispose tracker, heap utilization tracker and peak memory tracker require full instance tracking." }, callbacks.Errors);
        }

        [Fact]
        public void ProjectGivenWithSaveProjectIsSavedOnShutdownWhenChanged()
        {
            string folder = Path.Combine(Path.GetTempPath(), "appcore-sprj");
            Directory.CreateDirectory(folder);
            string projectFile = Path.Combine(folder, "App.prfproj");
            string sessionFile = Path.Combine(folder, "Run.prfsession");
            // The session file only has to exist for the project to list it. Its content is not
            // read here.
            File.WriteAllText(sessionFile, "");
            // The project file must exist before /prj opens it.
            new ProfilerProject(new ProfileProcessStartInfo(ProfilingType.Application, "app.exe"), new SessionSettings(), new DataCollectionRuleCollection(false)).Save(projectFile);
            try
            {
                var launch = new OutOfProcServiceLaunchSession(new SessionFileManager(), new Callbacks(), new Args(new[] { "/sprj", "/prj:" + projectFile }), LoggerManager.GetLogger("test"), false);

                // The session adds its saved file to the project.
                launch.LaunchSession((p, s, st, r, c) => { p.AddSession(sessionFile); return null; }, new SessionSettings(), null, true);
                // The project is written on shutdown, not when the session is added. Checking the
                // file before this call would read the old project.
                launch.ShutdownService();

                Assert.Equal(sessionFile, new ProfilerProject(projectFile).GetSessionFiles().Single().FilePath);
            }
            finally
            {
                // The recursive delete removes both files even when an assertion fails.
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Argument errors and other errors go into one list, so a test checks which messages came
        /// out and not which kind they were. Questions take their default answer.
        /// </summary>
        private sealed class Callbacks : ILaunchSessionCallbacks
        {
            public readonly List<string> Errors = new List<string>();

            public IAsyncOpWaiter AsyncOpWaiter => null;
            public void Shutdown() { }
            public string BrowseSessionFile() => null;
            public bool AskSaveSession(string message) => false;
            public SnapShotSaveSelection[] SelectSnapshotsToSave(ActiveSession session, SnapshotHeader[] snapshots) => null;
            public void ShowArgumentError(string message) => this.Errors.Add(message);
            public LaunchMessageResult AskQuestion(string message, string consoleMessage, LaunchMessageButtons buttons, LaunchMessageResult defaultResult) => defaultResult;
            public void ShowError(string message) => this.Errors.Add(message);
            public void ShowInformation(string message) { }
            public bool StartSession() => false;
            public void StartUI() { }
            public LeakAssertionOptions ShowLeakAssertions(ProfiledProcess process, MemoryLeak[] leaks) => null;
        }
    }
}
