/*
 * Listens on a named pipe with a background accept loop and hands each connected stream to a pool
 * task, so a slow handshake does not hold up later connections. The task reads the agent's first
 * frame, asks the handler for a process session, then either gives that session the channel or
 * answers Refused and closes it. Dispose sets the stopped flag and connects a throwaway client so
 * that a blocked accept returns and sees the flag.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using GaltaVan.Diagnostics;

namespace ProfilerSessions
{
    /// <summary>
    /// The named pipe of a running session that the agents of its processes connect to (the name
    /// that the process starters hand to the processes). Each connection begins with the agent's
    /// start request and process id (AgentMessage.Connect), which the connection handler takes;
    /// an accepted connection goes on as the process session's channel, a refused one is closed.
    /// </summary>
    internal sealed class ConnectorPipe : IDisposable
    {
        private static readonly ILogger Log = LoggerManager.GetLogger(typeof(ConnectorPipe));

        private readonly ConnectionHandler handler;
        private Thread acceptThread;
        /// <summary>
        /// Volatile because Dispose sets it on the caller's thread while the accept thread reads it
        /// between connections.
        /// </summary>
        private volatile bool stopped;

        internal ConnectorPipe(ConnectionHandler handler)
        {
            if (handler == null)
                throw new ArgumentNullException(nameof(handler));
            this.handler = handler;
            // A fresh GUID in "N" format (32 hex digits, no dashes) gives each connector its own
            // pipe name.
            this.PipeName = "GaltaVan.Profiler." + Guid.NewGuid().ToString("N");
        }

        internal string PipeName { get; }

        /// <summary>
        /// Starts taking connections.
        /// </summary>
        internal void Start()
        {
            this.acceptThread = new Thread(this.AcceptConnections) { IsBackground = true, Name = "Connector pipe " + this.PipeName };
            this.acceptThread.Start();
        }

        /// <summary>
        /// Takes no more connections; those taken go on.
        /// </summary>
        public void Dispose()
        {
            // Repeated Dispose calls return here; with no started thread there is no accept to
            // wake.
            if (this.stopped)
                return;
            this.stopped = true;
            if (this.acceptThread == null)
                return;

            // A waiting accept ends only as a client connects, so one is connected to end it.
            try
            {
                using (var client = new NamedPipeClientStream(".", this.PipeName, PipeDirection.InOut))
                    client.Connect(1000);
            }
            catch (Exception ex) when (ex is TimeoutException || ex is IOException)
            {
            }
            this.acceptThread.Join(1000);
        }

        private void AcceptConnections()
        {
            while (!this.stopped)
            {
                NamedPipeServerStream pipe = null;
                try
                {
                    // MaxAllowedServerInstances lets a new instance be created for the next client
                    // while earlier instances still carry taken connections.
                    pipe = new NamedPipeServerStream(this.PipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
                        PipeTransmissionMode.Byte, PipeOptions.None);
                    pipe.WaitForConnection();
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException || ex is UnauthorizedAccessException)
                {
                    Log.Error("The connector pipe failed to take a connection.", ex);
                    if (pipe != null)
                        pipe.Dispose();
                    if (this.stopped)
                        return;
                    // After a failure the loop pauses 100 ms before retrying, so a lasting error
                    // does not spin the thread.
                    Thread.Sleep(100);
                    continue;
                }

                // The wake-up client that Dispose connects lands here, and its connection is
                // dropped instead of handed on.
                if (this.stopped)
                {
                    pipe.Dispose();
                    return;
                }

                NamedPipeServerStream connected = pipe;
                Task.Run(() => this.TakeConnection(connected));
            }
        }

        private void TakeConnection(Stream pipe)
        {
            var channel = new AgentChannel(pipe);
            ProcessSession session = null;
            try
            {
                AgentMessage message;
                byte[] payload;
                // A closed connection, or a first message other than Connect, leaves session null,
                // which leads to Refused below.
                if (channel.TryReceive(out message, out payload) && message == AgentMessage.Connect)
                {
                    using (var reader = new BinaryReader(new MemoryStream(payload)))
                    {
                        ProcessStartRequest request = ProcessStartRequest.Read(reader);
                        int processId = reader.ReadInt32();
                        Log.Info("Process " + processId + " (" + request.RuntimeVersion + ") connects.");
                        session = this.handler(request, processId);
                    }
                }
            }
            catch (Exception ex)
            {
                // Fatal exceptions propagate; others are logged, and with session still null the
                // agent is refused.
                if (ExceptionManager.IsFatalException(ex))
                    throw;
                Log.Error("Failed to take the connection of a process.", ex);
            }

            try
            {
                if (session != null)
                {
                    // From here the session owns the channel, so the method returns without
                    // disposing it.
                    session.Connect(channel);
                    return;
                }
                channel.Send(AgentMessage.Refused, null);
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
                Log.Error("The connection of a process was lost as it was taken.", ex);
            }
            // Reached for refused or lost connections; disposing the channel also closes the pipe
            // stream.
            channel.Dispose();
        }
    }
}
