using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using GaltaVan.ProfilerAgent;
using Xunit;

namespace GaltaVan.Tests.ProfilerAgent
{
	/// <summary>
	/// The native agent's stand-in on Mono's log profiler: a program of the test's own runs under the profiler,
	/// and the log's heap shots show its objects; the log reader's rules for buffers that it can't read whole.
	/// </summary>
	public class MonoLogTests
	{
		/// <summary>
		/// The program grows only when a count arrives on standard input and answers with the new
		/// total, so each reply marks a point where all the leaves asked for exist. "quit" or the
		/// end of input ends it.
		/// </summary>
		const string GrowingProgram = @"
using System;
using System.Collections.Generic;
class Leaf { public int N; public Leaf(int n) { N = n; } }
static class Program
{
	static readonly List<Leaf> leaves = new List<Leaf>();
	static void Grow(int count) { for (int i = 0; i < count; i++) leaves.Add(new Leaf(leaves.Count)); }
	static void Main()
	{
		string line;
		while ((line = Console.ReadLine()) != null && line != ""quit"")
		{
			Grow(int.Parse(line));
			Console.WriteLine(""grown "" + leaves.Count);
		}
	}
}";

		[Fact]
		public void HeapShotsOfAGrowingListShowItsNewInstancesWithTheirReferencesAndAllocationStacks()
		{
			// A fresh folder per run keeps runs apart. It is removed in the outer finally, after
			// the profiled run has been disposed.
			string folder = Path.Combine(Path.GetTempPath(), "MonoLogTests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			try
			{
				string program = Compile(folder);
				// Allocation events and stacks are needed for the AllocationStack checks below.
				// The frames must reach from Grow out to Main.
				var profiler = new MonoLogProfiler(Path.Combine(folder, "run.mlpd")) { Allocations = true, MaxFrames = 8 };
				var start = new ProcessStartInfo(program) { RedirectStandardInput = true, RedirectStandardOutput = true };
				using (MonoProfiledProcess run = MonoProfiledProcess.Start(start, profiler))
				{
					try
					{
						// Start rewrites the start info it was given so that the program runs
						// under mono.
						Assert.Equal("mono", start.FileName);
						run.Process.StandardInput.WriteLine("100");
						// Reading the reply waits until Grow has returned, so the heap shot taken
						// next holds all 100 leaves.
						Assert.Equal("grown 100", run.Process.StandardOutput.ReadLine());
						MonoHeapShot first = run.TakeHeapShot(TimeSpan.FromSeconds(20));
						run.Process.StandardInput.WriteLine("200");
						Assert.Equal("grown 300", run.Process.StandardOutput.ReadLine());
						MonoHeapShot second = run.TakeHeapShot(TimeSpan.FromSeconds(20));

						Assert.Equal(2, run.Log.HeapShots.Count);
						Assert.Equal(run.Process.Id, run.Log.ProcessId);
						Assert.Equal(profiler.Port, run.Log.Port);
						// The list keeps every leaf, so nothing is collected between the shots:
						// 100 in the first, 100 + 200 = 300 in the second.
						Assert.Equal(100, first.Objects.Count(o => o.ClassName == "Leaf"));
						List<MonoHeapObject> leaves = second.Objects.Where(o => o.ClassName == "Leaf").ToList();
						Assert.Equal(300, leaves.Count);

						// The list's array references every leaf.
						var addresses = new HashSet<long>(leaves.Select(o => o.Address));
						// Single fails if any other Leaf[] in the second shot refers to one of the
						// leaves.
						MonoHeapObject array = second.Objects.Single(o => o.ClassName == "Leaf[]" && o.References.Any(addresses.Contains));
						// The array's capacity may be above 300, but exactly 300 of its references
						// must be leaves.
						Assert.Equal(300, array.References.Count(addresses.Contains));

						// Each leaf's stack, innermost first, names Grow before Main.
						Assert.All(leaves, o =>
						{
							Assert.NotNull(o.AllocationStack);
							// Only the program's own frames are compared, because other frames may
							// come between them.
							List<string> frames = o.AllocationStack.Where(f => f.StartsWith("Program:")).ToList();
							Assert.Equal(new[] { "Program:Grow (int)", "Program:Main ()" }, frames);
						});
						Assert.Contains(second.Roots, r => r.Kind == "Static" && second.Objects.Any(o => o.Address == r.Object && o.ClassName.StartsWith("System.Collections.Generic.List")));
						Assert.True(run.Log.GetGcCount(1) >= 2);

						run.Process.StandardInput.WriteLine("quit");
						Assert.True(run.Process.WaitForExit(10000));
					}
					finally
					{
						// This runs on every path, including after the program has already exited
						// on "quit".
						run.Kill();
					}
				}
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void AnUnknownOrTruncatedEventSkipsTheRestOfItsBufferOnly(bool unknown)
		{
			var first = new LogWriter();
			first.Class(0x10, "Leaf");
			first.VTable(0x20, 0x10);
			if (unknown)
			{
				// Everything after this unknown code in the first buffer is skipped, the heap shot
				// included.
				first.Event(0x0F); // no event of type 15
				first.HeapShot(1, 0x20); // never read
			}
			else
			{
				first.Event(0x06); // heap start
				// Two references are announced but only the value 8 follows before the buffer
				// ends, and no heap end is written.
				first.Event(0x26).SLeb(1).SLeb(0x20).ULeb(32).Byte(0).ULeb(2).ULeb(8); // the references end early
			}
			var second = new LogWriter();
			second.HeapShot(2, 0x20);

			string file = Path.GetTempFileName();
			try
			{
				// Both buffers carry thread 1; only the first one fails.
				File.WriteAllBytes(file, LogWriter.Header().Concat(first.Buffer(1)).Concat(second.Buffer(1)).ToArray());
				using (var reader = new MonoLogReader(file))
				{
					Assert.True(reader.Update());

					Assert.Equal(2, reader.BufferCount);
					Assert.Equal(1, reader.SkippedBuffers);
					MonoHeapShot shot = Assert.Single(reader.HeapShots);
					// The class and vtable come before the failing event in the first buffer, so
					// they are kept and name the object of the second buffer.
					MonoHeapObject leaf = Assert.Single(shot.Objects);
					Assert.Equal("Leaf", leaf.ClassName);
					// The written object value is added to the buffer's object base and shifted by
					// 3: (2 + 0x100) << 3 = 0x810.
					Assert.Equal((2 + LogWriter.ObjectBase) << 3, leaf.Address);
				}
			}
			finally
			{
				File.Delete(file);
			}
		}

		[Fact]
		public void ABufferIsReadOnceItIsComplete()
		{
			var events = new LogWriter();
			events.Class(0x10, "Leaf");
			events.VTable(0x20, 0x10);
			events.HeapShot(1, 0x20);
			byte[] header = LogWriter.Header();
			byte[] buffer = events.Buffer(1);

			string file = Path.GetTempFileName();
			try
			{
				// The last 3 bytes are held back, so the buffer is incomplete.
				File.WriteAllBytes(file, header.Concat(buffer.Take(buffer.Length - 3)).ToArray());
				using (var reader = new MonoLogReader(file))
				{
					Assert.False(reader.Update());
					Assert.True(reader.HeaderRead);
					// Position stays at the header end, so the incomplete buffer is read again
					// from its start once it is whole.
					Assert.Equal(header.Length, reader.Position);
					Assert.Empty(reader.HeapShots);

					// The reader still has the file open, so the append has to share it.
					using (var stream = new FileStream(file, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
						stream.Write(buffer, buffer.Length - 3, 3);
					Assert.True(reader.Update());

					Assert.Equal(header.Length + buffer.Length, reader.Position);
					Assert.Equal("Leaf", Assert.Single(Assert.Single(reader.HeapShots).Objects).ClassName);
				}
			}
			finally
			{
				File.Delete(file);
			}
		}

		static string Compile(string folder)
		{
			string source = Path.Combine(folder, "Growing.cs");
			string program = Path.Combine(folder, "Growing.exe");
			File.WriteAllText(source, GrowingProgram);
			var compile = new ProcessStartInfo("mcs", $"-out:\"{program}\" \"{source}\"")
			{
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};
			using (Process mcs = Process.Start(compile))
			{
				// The compiler's messages become the failure text.
				string output = mcs.StandardOutput.ReadToEnd() + mcs.StandardError.ReadToEnd();
				mcs.WaitForExit();
				Assert.True(mcs.ExitCode == 0, output);
			}
			return program;
		}

		/// <summary>Writes the events of one buffer of a format 17 log (pointer and object bases as below).</summary>
		sealed class LogWriter
		{
			public const long PointerBase = 0x1000;
			/// <summary>
			/// Object values in heap events are relative to this base (see the address check
			/// above).
			/// </summary>
			public const long ObjectBase = 0x100;

			readonly List<byte> bytes = new List<byte>();

			/// <summary>
			/// ABufferIsReadOnceItIsComplete expects the reader's position to land exactly at the
			/// end of these bytes.
			/// </summary>
			public static byte[] Header()
			{
				var header = new List<byte>();
				header.AddRange(BitConverter.GetBytes(0x4D505A01u));
				header.AddRange(new byte[] { 3, 0, 17, 8 });
				header.AddRange(BitConverter.GetBytes(1700000000000L));
				header.AddRange(BitConverter.GetBytes(5000L));
				header.AddRange(BitConverter.GetBytes(0));
				header.AddRange(BitConverter.GetBytes(0));
				header.AddRange(BitConverter.GetBytes(4242));
				header.AddRange(BitConverter.GetBytes((ushort)4711));
				// Each text is prefixed with its length including the trailing NUL: "linux" is 6
				// bytes.
				foreach (string text in new[] { "log:heapshot=ondemand", "x86-64", "linux" })
				{
					byte[] value = Encoding.UTF8.GetBytes(text + "\0");
					header.AddRange(BitConverter.GetBytes(value.Length));
					header.AddRange(value);
				}
				return header.ToArray();
			}

			/// <summary>
			/// The count written here must equal the event bytes appended after the five 64-bit
			/// values.
			/// </summary>
			public byte[] Buffer(long thread)
			{
				var buffer = new List<byte>();
				buffer.AddRange(BitConverter.GetBytes(0x4D504C01u));
				buffer.AddRange(BitConverter.GetBytes(bytes.Count));
				foreach (long value in new[] { 10000L, PointerBase, ObjectBase, thread, 0x5000L })
					buffer.AddRange(BitConverter.GetBytes(value));
				buffer.AddRange(bytes);
				return buffer.ToArray();
			}

			public LogWriter Event(int code) => Byte(code).ULeb(1);

			public void Class(long pointer, string name) => Event(0x22).Byte(1).SLeb(pointer).SLeb(0).Text(name);

			/// <summary>
			/// The vtable points at a class written earlier; HeapShot's vtable argument must point
			/// at a vtable like this one for the object to get a class name.
			/// </summary>
			public void VTable(long pointer, long klass) => Event(0x22).Byte(7).SLeb(pointer).SLeb(0).SLeb(klass);

			public void HeapShot(long obj, long vtable)
			{
				Event(0x06);
				// One object of size 32 with a reference count of 0, between heap start 0x06 and
				// heap end 0x16.
				Event(0x26).SLeb(obj).SLeb(vtable).ULeb(32).Byte(0).ULeb(0);
				Event(0x16);
			}

			public LogWriter Byte(int value)
			{
				bytes.Add((byte)value);
				return this;
			}

			/// <summary>
			/// 7 bits per byte, lowest first, high bit set on every byte but the last: 300 becomes
			/// 0xAC 0x02. Zero still writes one byte.
			/// </summary>
			public LogWriter ULeb(ulong value)
			{
				do
				{
					byte b = (byte)(value & 0x7F);
					value >>= 7;
					bytes.Add(value != 0 ? (byte)(b | 0x80) : b);
				} while (value != 0);
				return this;
			}

			/// <summary>
			/// The shift keeps the sign. Writing stops once the rest is all sign bits and bit 6 of
			/// the last byte agrees: -1 becomes 0x7F, 64 becomes 0xC0 0x00.
			/// </summary>
			public LogWriter SLeb(long value)
			{
				while (true)
				{
					byte b = (byte)(value & 0x7F);
					value >>= 7;
					if (value == 0 && (b & 0x40) == 0 || value == -1 && (b & 0x40) != 0)
					{
						bytes.Add(b);
						return this;
					}
					bytes.Add((byte)(b | 0x80));
				}
			}

			/// <summary>
			/// Event texts end with a NUL and have no length prefix, unlike the header's texts.
			/// </summary>
			LogWriter Text(string value)
			{
				bytes.AddRange(Encoding.UTF8.GetBytes(value));
				bytes.Add(0);
				return this;
			}
		}
	}
}
