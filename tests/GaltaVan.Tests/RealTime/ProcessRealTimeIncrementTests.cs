using System;
using System.IO;
using System.Linq;
using A;
using GaltaVan.Profiler;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Profiler.RealTime.Memory;
using GaltaVan.Profiler.Runtime;
using Data = GaltaVan.NetMemProfiler.Core.Serialization;
using Xunit;
using GaltaVan.IO;

namespace GaltaVan.Tests.RealTime
{
    /// <summary>
    /// A remote session reads the real-time increments of a process as the program's own buffers
    /// write them: each increment adds the reports, comments and runtimes it holds to what the
    /// process already has, and tells so.
    /// </summary>
    public class ProcessRealTimeIncrementTests
    {
        /// <summary>
        /// An empty session subclass is enough to build a ProfiledProcess.
        /// </summary>
        private sealed class Session : ProfilerSession
        {
        }

        private static ProcessRealTimeData NewData()
        {
            return new ProcessRealTimeData(new ProfiledProcess(new Session(), new ProcessHeader(new Data.ProcessHeader(), true)));
        }

        /// <summary>
        /// Writes the fields in the order ReadIncrement reads them: report times, a comment count
        /// with time and text, then version, app domain id and data of each runtime, then a closing
        /// false. Both orders must stay in step.
        /// </summary>
        private static BufferReader Increment(ProcessRealTimeData source, int heldReports, string comment)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            // heldReports is the count of report times the reader already holds; only the later
            // ones are written.
            source.ReportTimes.Write(writer, true, heldReports);
            writer.Write(comment != null ? 1 : 0);
            if (comment != null)
            {
                writer.Write(TimeSpan.FromSeconds(1).Ticks);
                writer.Write(comment);
            }
            RuntimeRealTimeData[] runtimes = source.GetRuntimes();
            writer.Write(runtimes.Length);
            foreach (RuntimeRealTimeData runtime in runtimes)
            {
                writer.Write(runtime.Runtime.Version.ToString());
                writer.Write(runtime.Runtime.AppDomainId);
                runtime.WriteData(writer, false, 0, null);
            }
            writer.Write(false);
            writer.Flush();
            stream.Position = 0;
            return new BufferReader(stream, true);
        }

        [Fact]
        public void IncrementsAddTheirReportsCommentsAndRuntimes()
        {
            ProcessRealTimeData agent = NewData();
            agent.ReportTimes.Add(0.5);
            agent.ReportTimes.Add(1.5);
            agent.GetRuntimeData(new ManagedRuntime(new Version(4, 0)) { AppDomainId = 1 });
            ProcessRealTimeData local = NewData();
            int commentsAdded = 0, updates = 0;
            local.RealTimeCommentAdded += (s, e) => commentsAdded++;
            local.RealTimeDataUpdated += (s, e) => updates++;

            // Nothing is held yet, so both reports 0.5 and 1.5 come across.
            ProcessRealTimeUpdate first = local.ReadIncrement(Increment(agent, 0, "GC"));
            local.NotifyIncrement(first.NewReports, first.NewComments, first.NewEntries);
            agent.ReportTimes.Add(2.5);
            // The reader holds 2 reports, so only 2.5 is new.
            ProcessRealTimeUpdate second = local.ReadIncrement(Increment(agent, local.ReportTimes.TotalCount, null));
            local.NotifyIncrement(second.NewReports, second.NewComments, second.NewEntries);

            Assert.Equal(new[] { 2, 1 }, new[] { first.NewReports, second.NewReports });
            Assert.Equal(new[] { 0.5, 1.5, 2.5 }, Enumerable.Range(0, 3).Select(i => local.ReportTimes[i]));
            Assert.Equal("GC", local.Comments.Single().Comment);
            Assert.Equal(new Version(4, 0), local.GetRuntimes().Single().Runtime.Version);
            Assert.Equal(1, commentsAdded);
            // One update per NotifyIncrement call, and the comment event only for the increment
            // that carried a comment.
            Assert.Equal(2, updates);
        }
    }
}
