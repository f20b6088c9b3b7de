// Stand-in for the native profiler agent (a CLR profiler that the profiled process loads; it is not in the
// tree), its part in the profiler's own process: for one program that runs under Mono's log profiler it plays the
// agent. It connects to the session's connector pipe with its start request and the process id, and answers the
// session's requests: a snapshot is a heap shot of the log profiler (MonoSnapshotWriter), a held-back peak
// snapshot is one taken as the managed heap grew past its peak, real-time figures are the log's (MonoRealTimeWriter),
// leak reports have nothing to resume, native resources are refused, and a stop ends the process when the session
// asks. The end of the process is reported.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using ProfilerSessions;

namespace GaltaVan.ProfilerAgent
{
	internal sealed class MonoAgent
	{
		static readonly TimeSpan PeakPollInterval = TimeSpan.FromMilliseconds(500);

		readonly MonoProfiledProcess profiled;
		readonly string programName;
		readonly string pipeName;
		readonly TimeSpan connectTimeout;
		readonly TimeSpan heapShotTimeout;
		readonly MonoSnapshotWriter snapshotWriter;
		readonly MonoRealTimeWriter realTimeWriter;
		readonly object shotLock = new object();
		bool withCallStacks;
		readonly object peakLock = new object();
		AgentChannel channel;
		volatile bool stopped;
		bool trackPeak;
		bool watchingPeak;
		long peakThresholdPercent;
		long peakHeapSize;
		IList<KeyValuePair<string, byte[]>> heldPeak;

		/// <param name="programName">The file name of the program, which the methods of the call stacks are told to be in.</param>
		public MonoAgent(MonoProfiledProcess profiled, string programName, string pipeName, TimeSpan connectTimeout, TimeSpan heapShotTimeout)
		{
			this.profiled = profiled;
			this.programName = programName;
			this.pipeName = pipeName;
			this.connectTimeout = connectTimeout;
			this.heapShotTimeout = heapShotTimeout;
			this.snapshotWriter = new MonoSnapshotWriter(RuntimeVersion.ToString(), programName);
			this.realTimeWriter = new MonoRealTimeWriter(RuntimeVersion.ToString());
		}

		/// <summary>The version of the mono runtime that runs the profiler (the profiled program's is the same installation).</summary>
		static Version RuntimeVersion
		{
			get
			{
				Type mono = Type.GetType("Mono.Runtime");
				var displayName = mono?.GetMethod("GetDisplayName", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)?.Invoke(null, null) as string;
				Version version;
				if (displayName != null && Version.TryParse(displayName.Split(' ')[0], out version))
					return version;
				return Environment.Version;
			}
		}

		/// <summary>Connects and serves the session on a thread of its own; the log is closed when the process has ended.</summary>
		public void Start()
		{
			new Thread(this.Run) { IsBackground = true, Name = "Mono agent of process " + this.profiled.Process.Id }.Start();
		}

		void Run()
		{
			bool accepted = false;
			try
			{
				// Like the native agent, which the runtime loads, it connects once the runtime runs the program (the log names
				// the program's image): before, the process may still be its starter's fork, and a heap shot asked for as
				// mono starts can stall its start. A log that can't be read is told of by the requests.
				var waited = Stopwatch.StartNew();
				bool running = false;
				while (!running && !this.profiled.HasExited && waited.Elapsed < this.connectTimeout)
				{
					try
					{
						this.profiled.ReadLog(log => running = log.LoadedImages.Any(image => Path.GetFileName(image) == this.programName));
					}
					catch (InvalidDataException)
					{
						break;
					}
					if (!running)
						Thread.Sleep(10);
				}
				var pipe = new NamedPipeClientStream(".", this.pipeName, PipeDirection.InOut);
				pipe.Connect((int)this.connectTimeout.TotalMilliseconds);
				this.channel = new AgentChannel(pipe);
				this.channel.Send(AgentMessage.Connect, writer =>
				{
					new ProcessStartRequest("Mono " + RuntimeVersion).Write(writer);
					writer.Write(this.profiled.Process.Id);
				});

				AgentMessage message;
				byte[] payload;
				accepted = this.channel.TryReceive(out message, out payload) && message == AgentMessage.Accepted;
				if (!accepted)
					return;
				this.withCallStacks = new BinaryReader(new MemoryStream(payload)).ReadBoolean();

				new Thread(this.WatchProcess) { IsBackground = true, Name = "Mono agent exit of process " + this.profiled.Process.Id }.Start();
				while (!this.stopped && this.channel.TryReceive(out message, out payload))
					this.Answer(message, payload);
			}
			catch (Exception ex) when (ex is IOException || ex is TimeoutException || ex is ObjectDisposedException || ex is InvalidOperationException)
			{
				Trace.WriteLine("Mono agent of process " + this.profiled.Process.Id + ": " + ex.Message);
			}
			finally
			{
				this.stopped = true;
				this.channel?.Dispose();
			}

			// Not profiled (refused, or no session to connect to): the program runs on without a session.
			if (!accepted)
				this.WaitForExit();
		}

		void Answer(AgentMessage request, byte[] payload)
		{
			var reader = new BinaryReader(new MemoryStream(payload));
			try
			{
				switch (request)
				{
				case AgentMessage.CollectSnapshot:
					reader.ReadInt32(); // the GC kind: a heap shot always runs a full collection
					IList<KeyValuePair<string, byte[]>> snapshot = this.TakeSnapshot();
					this.channel.Send(AgentMessage.SnapshotData, writer => { lock (this.shotLock) this.snapshotWriter.Write(writer, snapshot); });
					break;
				case AgentMessage.CollectPeakSnapshot:
					IList<KeyValuePair<string, byte[]>> peak;
					lock (this.peakLock)
					{
						peak = this.heldPeak;
						this.heldPeak = null;
					}
					if (peak == null)
						this.SendError("No peak snapshot is held back.");
					else
						this.channel.Send(AgentMessage.SnapshotData, writer => { lock (this.shotLock) this.snapshotWriter.Write(writer, peak); });
					break;
				case AgentMessage.SetPeakMemoryThreshold:
					bool startWatching;
					lock (this.peakLock)
					{
						this.trackPeak = reader.ReadBoolean();
						this.peakThresholdPercent = reader.ReadInt64();
						startWatching = this.trackPeak && !this.watchingPeak;
						this.watchingPeak |= startWatching;
					}
					if (startWatching)
						new Thread(this.WatchPeak) { IsBackground = true, Name = "Mono agent peak of process " + this.profiled.Process.Id }.Start();
					this.channel.Send(AgentMessage.Ok, null);
					break;
				case AgentMessage.ResetPeak:
					lock (this.peakLock)
					{
						this.peakHeapSize = 0;
						this.heldPeak = null;
					}
					this.channel.Send(AgentMessage.Ok, null);
					break;
				case AgentMessage.ResumeLeakReports:
					// Mono's log profiler reports no memory leaks, so none wait to be reported.
					this.channel.Send(AgentMessage.Ok, null);
					break;
				case AgentMessage.GetRealTimeData:
					int heldReports = reader.ReadInt32();
					double reportTime = reader.ReadDouble();
					this.profiled.ReadLog(log => this.realTimeWriter.AddReport(reportTime, log));
					this.channel.Send(AgentMessage.RealTimeData, writer => this.realTimeWriter.Write(writer, heldReports));
					break;
				case AgentMessage.TrackResources:
					this.SendError(MonoProfilerUnsupported.NativeResources);
					break;
				case AgentMessage.EndCollectInstances:
					break;
				case AgentMessage.Stop:
					this.stopped = true;
					if (reader.ReadBoolean() && !this.profiled.HasExited)
					{
						this.profiled.Kill();
						this.profiled.Process.WaitForExit(5000);
					}
					this.channel.Send(AgentMessage.Ok, null);
					break;
				default:
					this.SendError("The agent has no answer to " + request + ".");
					break;
				}
			}
			catch (Exception ex) when (ex is TimeoutException || ex is InvalidOperationException || ex is NotSupportedException || ex is InvalidDataException)
			{
				this.SendError(ex.Message);
			}
		}

		/// <summary>
		/// A heap shot, prepared as a snapshot after the moves that the runtime made before the shot ended (the moves
		/// of the shot's own collection come after its start; the shot shows the objects where they were moved to).
		/// </summary>
		IList<KeyValuePair<string, byte[]>> TakeSnapshot()
		{
			lock (this.shotLock)
			{
				MonoHeapShot shot = this.profiled.TakeHeapShot(this.heapShotTimeout);
				IList<long[]> movesBefore = null;
				this.profiled.ReadLog(log => movesBefore = log.TakeMovesBefore(shot.EndTime));
				foreach (long[] moves in movesBefore)
					this.snapshotWriter.ApplyMoves(moves);
				return this.snapshotWriter.Prepare(shot, this.withCallStacks);
			}
		}

		void SendError(string message)
		{
			this.channel.Send(AgentMessage.Error, writer => writer.Write(message));
		}

		/// <summary>Reports the end of the process, then closes the connection and the log.</summary>
		void WatchProcess()
		{
			int exitCode = this.WaitForExit();
			if (this.stopped)
				return;
			this.stopped = true;
			try
			{
				this.channel.Send(AgentMessage.ProcessExited, writer => writer.Write(exitCode));
			}
			catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
			{
			}
			this.channel.Dispose();
		}

		/// <summary>Waits for the end of the process, then closes the log; returns the exit code.</summary>
		int WaitForExit()
		{
			this.profiled.Process.WaitForExit();
			int exitCode = this.profiled.Process.ExitCode;
			lock (this.shotLock)
			{
				this.profiled.Dispose();
			}
			return exitCode;
		}

		/// <summary>
		/// While the session tracks the peak memory: when the managed heap grows past the last peak by more than the
		/// threshold (in percent), a heap shot is held back as the peak snapshot and the new peak is reported.
		/// </summary>
		void WatchPeak()
		{
			while (!this.stopped && !this.profiled.HasExited)
			{
				Thread.Sleep(PeakPollInterval);
				try
				{
					long heapSize = this.profiled.HeapSize;
					bool newPeak;
					lock (this.peakLock)
					{
						newPeak = this.trackPeak && heapSize > this.peakHeapSize + this.peakHeapSize * this.peakThresholdPercent / 100;
						if (newPeak)
							this.peakHeapSize = heapSize;
					}
					if (!newPeak)
						continue;

					IList<KeyValuePair<string, byte[]>> snapshot = this.TakeSnapshot();
					lock (this.peakLock)
						this.heldPeak = snapshot;
					this.channel.Send(AgentMessage.PeakReached, writer => writer.Write(heapSize));
				}
				catch (Exception ex) when (ex is IOException || ex is TimeoutException || ex is ObjectDisposedException || ex is InvalidOperationException || ex is InvalidDataException)
				{
					return;
				}
			}
		}
	}
}
