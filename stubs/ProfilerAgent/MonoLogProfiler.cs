// Stand-in for the native profiler agent (a CLR profiler that the profiled process loads; it is not in the
// tree): the agent's heap walk is handed to Mono's log profiler. This says how a program is started under the
// log profiler: heap shots on demand over its command port, GC events, GC roots when asked, allocations with
// their call stacks when asked, and nothing else ("nodefaults"), which keeps the log small.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace GaltaVan.ProfilerAgent
{
	public sealed class MonoLogProfiler
	{
		/// <summary>Options for a log written to <paramref name="outputFile"/> (null: a new temporary file) with the command server on <paramref name="port"/> (0: a free loopback port).</summary>
		public MonoLogProfiler(string outputFile = null, int port = 0)
		{
			if (outputFile == null)
			{
				outputFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "galtavan-" + Guid.NewGuid().ToString("N") + ".mlpd");
				OwnsOutputFile = true;
			}
			if (outputFile.IndexOf(',') >= 0)
				throw new ArgumentException("The log profiler's options are separated by commas: its output file can't hold one.", nameof(outputFile));
			OutputFile = System.IO.Path.GetFullPath(outputFile);
			Port = port != 0 ? port : FreeLoopbackPort();
		}

		public string OutputFile { get; }

		/// <summary>True when the output file is a temporary file that these options chose.</summary>
		public bool OwnsOutputFile { get; }

		/// <summary>The port of the profiler's command server.</summary>
		public int Port { get; }

		/// <summary>Whether allocations are logged with their call stacks ("alloc", "maxframes").</summary>
		public bool Allocations { get; set; }

		/// <summary>The frames of an allocation's call stack (the log profiler keeps at most 32).</summary>
		public int MaxFrames { get; set; } = 16;

		/// <summary>Whether heap shots report the GC roots ("gcroot").</summary>
		public bool Roots { get; set; } = true;

		/// <summary>The mono runtime that starts a program; found on the PATH by default.</summary>
		public string MonoPath { get; set; } = "mono";

		/// <summary>The log profiler's options, e.g. "log:nodefaults,gc,heapshot=ondemand,gcroot,port=1234,output=/tmp/x.mlpd".</summary>
		public string ProfilerOptions
		{
			get
			{
				var options = new StringBuilder("log:nodefaults,gc,heapshot=ondemand");
				if (Roots)
					options.Append(",gcroot");
				if (Allocations)
					options.Append(",alloc,gcmove,maxframes=").Append(MaxFrames);
				options.Append(",port=").Append(Port).Append(",output=").Append(OutputFile);
				return options.ToString();
			}
		}

		/// <summary>The runtime argument that loads the log profiler: "--profile=" and the options.</summary>
		public string ProfileArgument => "--profile=" + ProfilerOptions;

		/// <summary>The mono arguments that start <paramref name="program"/> with <paramref name="arguments"/> under the log profiler.</summary>
		public string GetMonoArguments(string program, string arguments)
		{
			string result = ProfileArgument + " " + Quote(program);
			return string.IsNullOrEmpty(arguments) ? result : result + " " + arguments;
		}

		/// <summary>
		/// Makes the start info start its program under mono with the log profiler; a start info that already
		/// starts mono gets the profiler's argument first. Like Process.Start, refuses a program that doesn't exist.
		/// </summary>
		public void Configure(ProcessStartInfo startInfo)
		{
			if (startInfo == null)
				throw new ArgumentNullException(nameof(startInfo));
			string name = System.IO.Path.GetFileNameWithoutExtension(startInfo.FileName ?? "");
			if (name == "mono" || name == "mono-sgen")
			{
				startInfo.Arguments = string.IsNullOrEmpty(startInfo.Arguments) ? ProfileArgument : ProfileArgument + " " + startInfo.Arguments;
			}
			else
			{
				string program = startInfo.FileName;
				string found = string.IsNullOrEmpty(program) ? null
					: File.Exists(program) ? program
					: startInfo.WorkingDirectory.Length > 0 && File.Exists(System.IO.Path.Combine(startInfo.WorkingDirectory, program)) ? System.IO.Path.Combine(startInfo.WorkingDirectory, program)
					: null;
				if (found == null)
					throw new Win32Exception(2, $"The program \"{program}\" doesn't exist.");
				startInfo.Arguments = GetMonoArguments(System.IO.Path.GetFullPath(found), startInfo.Arguments);
				startInfo.FileName = MonoPath;
			}
			// Environment and redirection need a direct start.
			startInfo.UseShellExecute = false;
		}

		static string Quote(string argument)
		{
			if (argument.Length > 0 && argument.IndexOfAny(new[] { ' ', '\t', '"' }) < 0)
				return argument;
			return "\"" + argument.Replace("\"", "\\\"") + "\"";
		}

		static int FreeLoopbackPort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			try
			{
				return ((IPEndPoint)listener.LocalEndpoint).Port;
			}
			finally
			{
				listener.Stop();
			}
		}
	}
}
