// Stand-in for the native profiler agent (a CLR profiler that the profiled process loads; it is not in the
// tree): the agent's heap walk is handed to Mono's log profiler. This is the client of the log profiler's
// command server, which takes the line "heapshot" (with heapshot=ondemand) and then has the next collection,
// which it starts through the finalizer thread, walk the heap.
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GaltaVan.ProfilerAgent
{
	public static class MonoCommandPort
	{
		public const string HeapShotCommand = "heapshot\n";

		/// <summary>
		/// Sends the heap shot command to 127.0.0.1:<paramref name="port"/>, on a connection of its own (the server
		/// reads a command per read, so two on one connection could run together). Tries again until the server
		/// listens (it starts with the runtime), the timeout passes or <paramref name="ended"/> tells that the program has ended.
		/// </summary>
		public static void SendHeapShotRequest(int port, TimeSpan timeout, Func<bool> ended = null)
		{
			byte[] command = Encoding.ASCII.GetBytes(HeapShotCommand);
			var watch = Stopwatch.StartNew();
			while (true)
			{
				try
				{
					using (var client = new TcpClient())
					{
						client.Connect(new IPEndPoint(IPAddress.Loopback, port));
						client.GetStream().Write(command, 0, command.Length);
						return;
					}
				}
				catch (SocketException e)
				{
					if (ended != null && ended())
						throw new InvalidOperationException($"The program ended before its log profiler took the heap shot command: {e.Message}", e);
					if (watch.Elapsed >= timeout)
						throw new TimeoutException($"The log profiler's command server on port {port} didn't take the heap shot command: {e.Message}", e);
				}
				Thread.Sleep(20);
			}
		}
	}
}
