using System;
using GaltaVan.NetMemProfiler;
using GaltaVan.Profiler;
using Xunit;

namespace GaltaVan.Tests.Presenters
{
    /// <summary>
    /// The recent lists that the start of a profiling session fills and the start pages read back.
    /// </summary>
    public class ProfilerHistoriesTests
    {
        [Fact]
        public void HistoryKeepsMostRecentFirstWithoutDuplicatesUpToItsLimit()
        {
            // A new history name on every run, so entries stored by earlier runs cannot change the
            // counts.
            StringHistory history = StringHistory.GetHistoryOf("Test-" + Guid.NewGuid().ToString("N"));
            history.AddString("a");
            history.AddString("b");
            // Adding "a" again moves it to the front instead of making a second entry.
            history.AddString("a");
            Assert.Equal(new[] { "a", "b" }, history.GetStrings(false));

            // Adding MaxCount + 5 strings pushes out the oldest. With a limit of 10, s14 would be
            // first.
            for (int i = 0; i < StringHistory.MaxCount + 5; i++)
                history.AddString("s" + i);
            string[] strings = history.GetStrings(false);
            Assert.Equal(StringHistory.MaxCount, strings.Length);
            Assert.Equal("s" + (StringHistory.MaxCount + 4), strings[0]);

            // The empty string is returned as most recent only when GetStrings is called with
            // true; with false the newest non-empty entry is first.
            history.AddString("");
            Assert.True(history.MostRecentIsEmpty);
            Assert.Equal("", history.GetStrings(true)[0]);
            Assert.Equal(strings[0], history.GetStrings(false)[0]);
        }

        [Fact]
        public void RecentStartInfoFillsTheApplicationHistories()
        {
            // A unique program path, so this entry cannot match one left in the shared histories.
            string program = @"C:\apps\" + Guid.NewGuid().ToString("N") + ".exe";
            var startInfo = new ProfileProcessStartInfo(ProfilingType.Application, program);
            startInfo.ProgramPath = program;
            startInfo.ProgramArguments = "-x";
            startInfo.WorkingDirectory = @"C:\apps";
            ProfilerHistories.AddRecentStartInfo(startInfo, true);
            // The same start info is added twice, and the recent apps list still holds a single
            // entry for it.
            ProfilerHistories.AddRecentStartInfo(startInfo, true);

            Assert.Equal(program, ProfilerHistories.ApplicationsHistory.GetStrings(false)[0]);
            Assert.Equal("-x", ProfilerHistories.ApplicationArgsHistory.GetStrings(false)[0]);
            ProfileProcessStartInfo[] recent = ProfilerHistories.GetRecentProfiledApps();
            Assert.Equal(program, recent[0].ProgramPath);
            Assert.Single(recent, s => s.ProgramPath == program);
        }
    }
}
