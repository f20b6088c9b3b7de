using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using A;
using GaltaVan.Diagnostics;
using GaltaVan.Profiler;
using GaltaVan.Profiler.Memory;
using GaltaVan.Profiler.RealTime;
using GaltaVan.Threading;
using GaltaVan.IO;

namespace ProfilerSessions
{
    /// <summary>
    /// The part of a running session that follows one profiled process: its connection to the
    /// process's agent (AgentChannel, from the session's connector pipe), the requests the session
    /// sends over it (snapshots, real-time data, peak and leak settings, stop) and the agent's own
    /// reports (a new peak, a snapshot that the program asks for, its end). Requests go one at a
    /// time; the reports are handled in order on a worker, and held back while the session
    /// suspends processing.
    /// </summary>
    internal sealed class ProcessSession : IDisposable
    {
        private static readonly ILogger Log = LoggerManager.GetLogger(typeof(ProcessSession));
        private static readonly TimeSpan RealTimeInterval = TimeSpan.FromSeconds(1);

        private readonly object requestLock = new object();
        private readonly object syncRoot = new object();
        private readonly Queue<KeyValuePair<AgentMessage, byte[]>> reports = new Queue<KeyValuePair<AgentMessage, byte[]>>();
        private readonly DateTime startTime = DateTime.Now;
        private readonly string runtimeVersion;
        private AgentChannel channel;
        private TaskCompletionSource<KeyValuePair<AgentMessage, byte[]>> pendingReply;
        private int repliesToDiscard;
        private int suspendCount;
        private bool handlingReports;
        private bool stopping;
        private volatile bool processExited;
        // The rules of the instance data to collect; the agent is given none of its own.
        private DataCollectionRuleCollection instanceDataCollectionRules;

        internal ProcessSession(ProfiledProcess process, ProcessInfo processInfo, ProcessLauncher launcher, ProcessStartRequest request)
        {
            this.Process = process;
            this.ProcessInfo = processInfo;
            this.Launcher = launcher;
            this.runtimeVersion = request.RuntimeVersion;
            this.State = ActiveSessionState.Starting;
        }

        internal ProfiledProcess Process { get; }

        internal ProcessInfo ProcessInfo { get; }

        /// <summary>
        /// The launcher that started the process; null for a process that another one started.
        /// </summary>
        internal ProcessLauncher Launcher { get; }

        internal ActiveSessionState State { get; private set; }

        /// <summary>
        /// Whether the agent holds back a peak snapshot as the process's memory reaches a new peak.
        /// </summary>
        internal bool TracksPeakSnapshot { get; private set; }

        private ManagedProfilingSession Session
        {
            get { return (ManagedProfilingSession)this.Process.Session; }
        }

        /// <summary>
        /// Takes the connection of the accepted agent: the agent is answered, the process joins
        /// the session and runs.
        /// </summary>
        internal void Connect(AgentChannel agentChannel)
        {
            lock (this.syncRoot)
            {
                this.channel = agentChannel;
            }
            ManagedProfilingSession session = this.Session;
            agentChannel.Send(AgentMessage.Accepted, writer => writer.Write(session.Settings.EnableAllocationCallStacks));
            if (this.Launcher != null)
                this.Launcher.ProcessConnected(this.ProcessInfo);
            Log.Info("Process " + this.ProcessInfo.Id + " (" + this.runtimeVersion + ") is profiled.");

            var receiver = new Thread(this.ReceiveMessages) { IsBackground = true, Name = "Agent of process " + this.ProcessInfo.Id };
            receiver.Start();

            if (session.SessionFile.SessionStartTime == null)
                session.SessionFile.SessionStartTime = DateTime.Now;
            session.AddProcess(this.Process);
            if (session.SnapshotCallback != null)
                session.SnapshotCallback.SessionConnected(this.ProcessInfo, 0);
            try
            {
                this.ResetMemThresholds(session.Settings.TrackPeakMemory, session.Settings.PeakMemoryTreshold);
            }
            catch (ProfilerException ex)
            {
                Log.Error("Failed to set the peak memory threshold.", ex);
            }
            if (session.ResourceTrackerEnabled)
            {
                try
                {
                    this.SendRequest(AgentMessage.TrackResources, null, AgentMessage.Ok, OpInfoToken.Empty);
                }
                catch (ProfilerException ex)
                {
                    // The agent can't track the process's native resources; the session profiles its
                    // managed memory only, and says so.
                    Log.Warn("Native resources of process " + this.ProcessInfo.Id + " are not tracked: " + ex.Message);
                    if (session.StatusTracker != null)
                        session.StatusTracker.AddMessage(ex.Message, StatusVisibility.General);
                }
            }

            bool running;
            lock (this.syncRoot)
            {
                // A connection that has ended already leaves the process stopped.
                running = this.State == ActiveSessionState.Starting;
                if (running)
                    this.State = ActiveSessionState.Running;
            }
            if (running)
                session.OnProcessStateChanged(this, ActiveSessionState.Running);
            if (running && session.CollectRealTime)
                new Thread(this.CollectRealTimeData) { IsBackground = true, Name = "Real-time data of process " + this.ProcessInfo.Id }.Start();
        }

        internal void SetInstanceDataCollectionRules(DataCollectionRuleCollection rules)
        {
            this.instanceDataCollectionRules = rules;
        }

        /// <summary>
        /// Collects a snapshot of the process into header (the process's part of the snapshot).
        /// </summary>
        internal void CollectSnapshot(ProcessSnapshotHeader header, SnapshotCollection gcType, OpInfoToken token)
        {
            // Read before another request's answer: a snapshot's types follow those of the one sent before it.
            lock (this.requestLock)
            {
                byte[] data = this.SendRequest(AgentMessage.CollectSnapshot, writer =>
                {
                    writer.Write((int)gcType);
                    writer.Write(header.Snapshot.SnapShotNumber);
                }, AgentMessage.SnapshotData, token);
                this.ReadSnapshot(header, data, token);
            }
        }

        /// <summary>
        /// While the process is profiled, asks its agent for its real-time data every RealTimeInterval
        /// and reads the increment into the process's real-time data; a failed request or a read
        /// error ends it.
        /// </summary>
        private void CollectRealTimeData()
        {
            ProcessRealTimeData data = this.Process.RealTimeData;
            while (data != null)
            {
                Thread.Sleep(RealTimeInterval);
                lock (this.syncRoot)
                {
                    if (this.channel == null || this.stopping)
                        return;
                }

                int reportCount;
                using (data.EnterRead())
                    reportCount = data.ReportTimes.TotalCount;
                double reportTime = (DateTime.Now - (this.Session.SessionFile.SessionStartTime ?? this.startTime)).TotalSeconds;
                try
                {
                    byte[] increment = this.SendRequest(AgentMessage.GetRealTimeData, writer =>
                    {
                        writer.Write(reportCount);
                        writer.Write(reportTime);
                    }, AgentMessage.RealTimeData, OpInfoToken.Empty);
                    using (var reader = new BufferReader(new MemoryStream(increment), true))
                    {
                        ProcessRealTimeUpdate update = data.ReadIncrement(reader);
                        data.NotifyIncrement(update.NewReports, update.NewComments, update.NewEntries);
                    }
                }
                catch (Exception ex) when (ex is ProfilerException || ex is OperationCanceledException)
                {
                    Log.Info("Real-time data of process " + this.ProcessInfo.Id + " ended: " + ex.Message);
                    return;
                }
                catch (Exception ex) when (!ExceptionManager.IsFatalException(ex))
                {
                    Log.Error("Failed to read the real-time data of process " + this.ProcessInfo.Id + ".", ex);
                    return;
                }
            }
        }

        /// <summary>
        /// Called before an operation that may be given up through CancelPending: a stop, but also
        /// each snapshot, so the process profiles on; only Stop (and Dispose) end it.
        /// </summary>
        internal void PrepareStop()
        {
        }

        /// <summary>
        /// Gives up the request that waits for the agent's answer (it ends as cancelled).
        /// </summary>
        internal void CancelPending()
        {
            TaskCompletionSource<KeyValuePair<AgentMessage, byte[]>> reply;
            lock (this.syncRoot)
            {
                reply = this.pendingReply;
            }
            if (reply != null)
                reply.TrySetCanceled();
        }

        /// <summary>
        /// Ends profiling of the process; with endProcess, the agent ends the process too.
        /// </summary>
        internal void Stop(bool endProcess, OpInfoToken token)
        {
            lock (this.syncRoot)
            {
                this.stopping = true;
                if (this.State == ActiveSessionState.Stopped || this.channel == null)
                {
                    this.State = ActiveSessionState.Stopped;
                    return;
                }
                this.State = ActiveSessionState.Stopping;
            }

            try
            {
                this.SendRequest(AgentMessage.Stop, writer => writer.Write(endProcess), AgentMessage.Ok, token);
            }
            catch (ProfilerException ex)
            {
                // The process has ended already.
                Log.Info("Stop of process " + this.ProcessInfo.Id + ": " + ex.Message);
            }
            this.Close();
        }

        /// <summary>
        /// The snapshot that the agent asked for (CollectSnapshotRequested) has been collected.
        /// </summary>
        internal void EndCollectInstances()
        {
            this.SendNotice(AgentMessage.EndCollectInstances, null);
        }

        /// <summary>
        /// Forgets the peak and the peak snapshot that the agent holds back.
        /// </summary>
        internal void ResetPeakLeaks()
        {
            this.Process.PendingPeak = null;
            this.SendRequestIfConnected(AgentMessage.ResetPeak, null);
        }

        internal void ResumeLeakReports()
        {
            this.SendRequestIfConnected(AgentMessage.ResumeLeakReports, null);
        }

        /// <summary>
        /// Tells the agent whether to track the peak memory, and how much (in percent) the memory must
        /// pass the last peak to make a new one.
        /// </summary>
        internal void ResetMemThresholds(bool trackPeakMemory, int? peakMemoryThreshold)
        {
            this.TracksPeakSnapshot = trackPeakMemory;
            this.SendRequestIfConnected(AgentMessage.SetPeakMemoryThreshold, writer =>
            {
                writer.Write(trackPeakMemory);
                writer.Write((long)(peakMemoryThreshold ?? 0));
            });
        }

        /// <summary>
        /// Holds back the agent's reports until ResumeProcessing; with waitForReports, waits until a
        /// report being handled is done.
        /// </summary>
        internal void SuspendProcessing(OpInfoToken token, bool waitForReports)
        {
            lock (this.syncRoot)
            {
                this.suspendCount++;
                while (waitForReports && this.handlingReports)
                {
                    token.CheckCancelled();
                    Monitor.Wait(this.syncRoot, 100);
                }
            }
        }

        internal void ResumeProcessing()
        {
            lock (this.syncRoot)
            {
                if (this.suspendCount > 0)
                    this.suspendCount--;
            }
            this.HandleReports();
        }

        /// <summary>
        /// The peak snapshot held back has been collected; the next peak is held back anew.
        /// </summary>
        internal void MarkPeakCollected()
        {
            this.Process.PendingPeak = null;
        }

        public void Dispose()
        {
            this.PrepareStop();
            this.Close();
            this.ProcessInfo.Dispose();
        }

        private void Close()
        {
            AgentChannel closed;
            lock (this.syncRoot)
            {
                closed = this.channel;
                this.channel = null;
                this.State = ActiveSessionState.Stopped;
            }
            if (closed != null)
            {
                closed.Dispose();
                ISnapshotCallback snapshotCallback = this.Session.SnapshotCallback;
                if (snapshotCallback != null)
                    snapshotCallback.SessionDisconnected(this.ProcessInfo);
            }
        }

        /// <summary>
        /// Reads the streams of a snapshot that the agent sent: its metadata and call stack functions
        /// at once into the process's reader, the others into the session's stream source, from where
        /// the snapshot is read into header.
        /// </summary>
        private void ReadSnapshot(ProcessSnapshotHeader header, byte[] data, OpInfoToken token)
        {
            SnapshotLoader loader = this.Session.SnapshotLoader;
            string name = SnapshotKeys.GetStreamName(header);
            using (var reader = new BinaryReader(new MemoryStream(data)))
            using (loader.StreamSource.BeginUpdate())
            {
                for (int count = reader.ReadInt32(); count > 0; count--)
                {
                    string entryName = reader.ReadString();
                    byte[] entry = reader.ReadBytes(reader.ReadInt32());
                    if (entryName == SessionFileWriter.MetadataPath || entryName == SessionFileWriter.CallStacksPath)
                    {
                        loader.ReadMetadata(this.Process.Id, entryName, new MemoryStream(entry));
                    }
                    else
                    {
                        using (Stream stream = loader.StreamSource.CreateStream(name + entryName))
                            stream.Write(entry, 0, entry.Length);
                    }
                }
            }

            loader.LoadSnapshot(this.Process, header, token);
            header.AccumulatedRuntime = DateTime.Now - this.startTime;
        }

        private byte[] SendRequest(AgentMessage request, Action<BinaryWriter> writePayload, AgentMessage expectedReply, OpInfoToken token)
        {
            lock (this.requestLock)
            {
                var reply = new TaskCompletionSource<KeyValuePair<AgentMessage, byte[]>>();
                AgentChannel agentChannel;
                lock (this.syncRoot)
                {
                    agentChannel = this.channel;
                    if (agentChannel == null)
                        throw new ProfilerException("The profiled process " + this.ProcessInfo.Id + " is no longer connected.");
                    this.pendingReply = reply;
                }

                try
                {
                    agentChannel.Send(request, writePayload);
                    using (token.RegisterCancellationCallback(() => reply.TrySetCanceled()))
                    {
                        try
                        {
                            reply.Task.Wait();
                        }
                        catch (AggregateException)
                        {
                        }
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
                {
                    reply.TrySetException(ex);
                }
                finally
                {
                    lock (this.syncRoot)
                    {
                        if (this.pendingReply == reply)
                        {
                            this.pendingReply = null;
                            // The answer to a request given up comes later; it is not taken for the next one's.
                            if (!reply.Task.IsCompleted || reply.Task.IsCanceled)
                                this.repliesToDiscard++;
                        }
                    }
                }

                if (reply.Task.IsCanceled)
                {
                    token.CheckCancelled();
                    throw new OperationCanceledException();
                }
                if (reply.Task.IsFaulted)
                    throw new ProfilerException("The connection to the profiled process " + this.ProcessInfo.Id + " was lost.", reply.Task.Exception.InnerException);

                KeyValuePair<AgentMessage, byte[]> answer = reply.Task.Result;
                if (answer.Key == AgentMessage.Error)
                {
                    using (var reader = new BinaryReader(new MemoryStream(answer.Value)))
                        throw new ProfilerException(reader.ReadString());
                }
                if (answer.Key != expectedReply)
                    throw new ProfilerException("The profiled process " + this.ProcessInfo.Id + " answered " + answer.Key + " to " + request + ".");
                return answer.Value;
            }
        }

        private void SendRequestIfConnected(AgentMessage request, Action<BinaryWriter> writePayload)
        {
            lock (this.syncRoot)
            {
                if (this.channel == null || this.stopping)
                    return;
            }
            this.SendRequest(request, writePayload, AgentMessage.Ok, OpInfoToken.Empty);
        }

        private void SendNotice(AgentMessage notice, Action<BinaryWriter> writePayload)
        {
            AgentChannel agentChannel;
            lock (this.syncRoot)
            {
                agentChannel = this.channel;
            }
            try
            {
                if (agentChannel != null)
                    agentChannel.Send(notice, writePayload);
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
                Log.Info("Notice to process " + this.ProcessInfo.Id + " not sent: " + ex.Message);
            }
        }

        private void ReceiveMessages()
        {
            AgentChannel agentChannel;
            lock (this.syncRoot)
            {
                agentChannel = this.channel;
            }

            try
            {
                AgentMessage message;
                byte[] payload;
                while (agentChannel != null && agentChannel.TryReceive(out message, out payload))
                {
                    switch (message)
                    {
                        case AgentMessage.PeakReached:
                        case AgentMessage.CollectSnapshotRequested:
                        case AgentMessage.ProcessExited:
                            // Known at once, so that the end of the connection that follows is told as the
                            // process's end.
                            if (message == AgentMessage.ProcessExited)
                                this.processExited = true;
                            lock (this.syncRoot)
                            {
                                this.reports.Enqueue(new KeyValuePair<AgentMessage, byte[]>(message, payload));
                            }
                            this.HandleReports();
                            break;
                        default:
                            TaskCompletionSource<KeyValuePair<AgentMessage, byte[]>> reply = null;
                            lock (this.syncRoot)
                            {
                                if (this.repliesToDiscard > 0)
                                {
                                    this.repliesToDiscard--;
                                }
                                else
                                {
                                    reply = this.pendingReply;
                                    this.pendingReply = null;
                                }
                            }
                            if (reply != null)
                                reply.TrySetResult(new KeyValuePair<AgentMessage, byte[]>(message, payload));
                            break;
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
                Log.Info("Connection to process " + this.ProcessInfo.Id + " ended: " + ex.Message);
            }

            this.OnDisconnected();
        }

        /// <summary>
        /// The agent has closed the connection: a request waiting for an answer fails, and unless the
        /// session stops, the process's end stops its part of the session.
        /// </summary>
        private void OnDisconnected()
        {
            TaskCompletionSource<KeyValuePair<AgentMessage, byte[]>> reply;
            bool failed;
            lock (this.syncRoot)
            {
                reply = this.pendingReply;
                this.pendingReply = null;
                failed = !this.stopping && this.State != ActiveSessionState.Stopped;
                this.State = ActiveSessionState.Stopped;
            }
            if (reply != null)
                reply.TrySetException(new IOException("The profiled process closed its connection."));

            if (failed)
            {
                ProfilerStopReason reason = this.processExited ? ProfilerStopReason.ApplicationTerminated : ProfilerStopReason.ConnectionLost;
                this.Session.StopProcessSession(this, reason, null);
            }
        }

        /// <summary>
        /// Handles the agent's reports in order on a worker, unless processing is suspended.
        /// </summary>
        private void HandleReports()
        {
            lock (this.syncRoot)
            {
                if (this.handlingReports || this.suspendCount > 0 || this.reports.Count == 0)
                    return;
                this.handlingReports = true;
            }

            ThreadPool.QueueUserWorkItem(state =>
            {
                while (true)
                {
                    KeyValuePair<AgentMessage, byte[]> report;
                    lock (this.syncRoot)
                    {
                        if (this.suspendCount > 0 || this.reports.Count == 0)
                        {
                            this.handlingReports = false;
                            Monitor.PulseAll(this.syncRoot);
                            return;
                        }
                        report = this.reports.Dequeue();
                    }

                    try
                    {
                        this.HandleReport(report.Key, report.Value);
                    }
                    catch (Exception ex)
                    {
                        if (ExceptionManager.IsFatalException(ex))
                            throw;
                        Log.Error("Failed to handle " + report.Key + " of process " + this.ProcessInfo.Id + ".", ex);
                    }
                }
            });
        }

        private void HandleReport(AgentMessage report, byte[] payload)
        {
            using (var reader = new BinaryReader(new MemoryStream(payload)))
            {
                switch (report)
                {
                    case AgentMessage.PeakReached:
                        this.HoldPeak(reader.ReadInt64());
                        break;
                    case AgentMessage.CollectSnapshotRequested:
                        string name = reader.ReadString();
                        this.Session.CollectTriggeredSnapshot(this, string.IsNullOrEmpty(name) ? null : name);
                        break;
                    case AgentMessage.ProcessExited:
                        this.Session.OnProcessExited(this, reader.ReadInt32());
                        break;
                }
            }
        }

        /// <summary>
        /// The process's memory passed its peak: the peak snapshot that the agent holds back is
        /// pending for the session, under a snapshot number of its own.
        /// </summary>
        private void HoldPeak(long totalBytes)
        {
            lock (this.syncRoot)
            {
                if (!this.TracksPeakSnapshot || this.stopping)
                    return;
            }

            SnapshotHeader header = this.Session.CreateSnapshotHeader(null, SnapshotCollection.Peak);
            ProcessSnapshotHeader processHeader = header.AddProcess(this.Process.Id, new InstanceSnapshot());
            this.Process.PendingPeak = new AgentPeak(this, new SnapshotInfo(processHeader));
            var peakSnapshot = new PeakSnapshotInfo(this.Process.Id, totalBytes);
            this.Process.ResetPeakSnapshot(peakSnapshot);
            this.Session.RaisePeakSnapshotChanged(peakSnapshot);
        }

        /// <summary>
        /// A peak snapshot that the agent of the process holds back.
        /// </summary>
        private sealed class AgentPeak : PeakCallback
        {
            private readonly ProcessSession owner;

            internal AgentPeak(ProcessSession owner, SnapshotInfo snapshot)
                : base(snapshot)
            {
                this.owner = owner;
            }

            public override void Collect(OpInfoToken token)
            {
                lock (this.owner.requestLock)
                {
                    byte[] data = this.owner.SendRequest(AgentMessage.CollectPeakSnapshot, writer => writer.Write(this.Snapshot.HeaderId),
                        AgentMessage.SnapshotData, token);
                    this.owner.ReadSnapshot(this.Snapshot.Header, data, token);
                }
            }
        }
    }
}
