// Stand-in for the native profiler agent (a CLR profiler that the profiled process loads; it is not in the
// tree): the agent's heap walk is handed to Mono's log profiler. This reads the profiler's log file (data
// format 17, Debian's mono 6.8) while the process is still writing it: complete buffers only, from where the
// last read stopped. It keeps the images, the classes (through their vtables), the jitted method names, the allocations
// with their call stacks (followed through the GC's moves) and their count, the GC events, moves and heap resizes,
// the registered roots and, per heap shot, the objects with their references and the roots.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace GaltaVan.ProfilerAgent
{
	public sealed class MonoLogReader : IDisposable
	{
		public const int SupportedFormat = 17;

		const uint HeaderId = 0x4D505A01;
		const uint BufferId = 0x4D504C01;
		const int FixedHeaderSize = 38;
		const int BufferHeaderSize = 48;
		const int ChunkSize = 16 << 20;

		static readonly string[] RootSources =
		{
			"External", "Stack", "FinalizerQueue", "Static", "ThreadStatic", "ContextStatic", "GCHandle", "JIT",
			"Threading", "Domain", "Reflection", "Marshal", "ThreadPool", "Debugger", "Handle", "Ephemeron", "ToggleRef"
		};

		readonly string path;
		FileStream stream;
		long position;
		byte[] chunk = new byte[0];

		readonly Dictionary<long, string> classNames = new Dictionary<long, string>();
		readonly Dictionary<long, long> vtableClasses = new Dictionary<long, long>();
		readonly Dictionary<long, string> methodNames = new Dictionary<long, string>();
		readonly SortedList<long, RegisteredRoot> registeredRoots = new SortedList<long, RegisteredRoot>();
		Dictionary<long, long[]> allocationStacks = new Dictionary<long, long[]>();
		readonly Dictionary<long[], long[]> stackPool = new Dictionary<long[], long[]>(new StackComparer());
		readonly Dictionary<long, HeapShotBuilder> openHeapShots = new Dictionary<long, HeapShotBuilder>();
		readonly List<MonoHeapShot> heapShots = new List<MonoHeapShot>();
		readonly List<int> gcCounts = new List<int> { 0, 0 };
		readonly List<string> images = new List<string>();
		List<KeyValuePair<long, long[]>> gcMoves = new List<KeyValuePair<long, long[]>>();

		public MonoLogReader(string path)
		{
			if (path == null)
				throw new ArgumentNullException(nameof(path));
			this.path = path;
		}

		public string Path => path;

		/// <summary>Bytes of the file read so far (the header and the complete buffers).</summary>
		public long Position => position;

		public bool HeaderRead { get; private set; }

		public int Format { get; private set; }

		public int PointerSize { get; private set; }

		/// <summary>The process id that the log header names.</summary>
		public int ProcessId { get; private set; }

		/// <summary>The command server's port that the log header names (0 before the header is read).</summary>
		public int Port { get; private set; }

		/// <summary>The profiled runtime's start, in ms since the Unix epoch.</summary>
		public long StartupTime { get; private set; }

		/// <summary>The profiled runtime's start on the log's own clock (ns); event times are on this clock.</summary>
		public long StartupTimeNs { get; private set; }

		public string Arguments { get; private set; }

		public string Architecture { get; private set; }

		public string OperatingSystem { get; private set; }

		public int BufferCount { get; private set; }

		/// <summary>Buffers whose rest was skipped on an unknown value or a truncated event.</summary>
		public int SkippedBuffers { get; private set; }

		public string LastSkipReason { get; private set; }

		/// <summary>The complete heap shots read so far, in the order of their heap end events.</summary>
		public IList<MonoHeapShot> HeapShots => heapShots.AsReadOnly();

		/// <summary>Collections started per generation (index = generation; Mono's SGen has 0 and 1).</summary>
		public IList<int> GcCounts => new ReadOnlyCollection<int>(gcCounts.ToArray());

		/// <summary>The heap size of the last heap resize event (0 before one).</summary>
		public long HeapSize { get; private set; }

		/// <summary>The time of the last GC event (ns on the log's clock; 0 before one).</summary>
		public long LastGcTime { get; private set; }

		/// <summary>The allocations read so far.</summary>
		public long AllocationCount { get; private set; }

		/// <summary>The bytes of the allocations read so far.</summary>
		public long AllocatedBytes { get; private set; }

		/// <summary>The file names of the images that the log has told of (as it first names a class or method of one).</summary>
		public IList<string> LoadedImages => images.AsReadOnly();

		/// <summary>
		/// The GC's moves of objects (old and new address pairs, one batch per event) logged before
		/// <paramref name="time"/> (ns on the log's clock) and not taken before, in the order they happened.
		/// </summary>
		public IList<long[]> TakeMovesBefore(long time)
		{
			// Buffers of different threads interleave: the batches are put in time order (a stable sort).
			List<KeyValuePair<long, long[]>> ordered = gcMoves.OrderBy(move => move.Key).ToList();
			gcMoves = ordered.SkipWhile(move => move.Key < time).ToList();
			return ordered.TakeWhile(move => move.Key < time).Select(move => move.Value).ToList();
		}

		public int GetGcCount(int generation)
		{
			return generation >= 0 && generation < gcCounts.Count ? gcCounts[generation] : 0;
		}

		/// <summary>Reads the complete buffers that were written since the last call; true if any was read.</summary>
		public bool Update()
		{
			if (stream == null)
			{
				if (!File.Exists(path))
					return false;
				try
				{
					stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
				}
				catch (FileNotFoundException)
				{
					return false;
				}
			}
			bool any = false;
			int want = ChunkSize;
			while (true)
			{
				long available = stream.Length - position;
				if (available <= 0)
					break;
				int count = (int)Math.Min(available, want);
				int read = Read(count);
				int offset = 0, needed = 0;
				if (!HeaderRead)
				{
					offset = ReadHeader(chunk, read);
					if (offset == 0)
						break;
				}
				while (read - offset >= BufferHeaderSize)
				{
					if (BitConverter.ToUInt32(chunk, offset) != BufferId)
						throw new InvalidDataException($"The log {path} holds no buffer at offset {position + offset}.");
					int size = (int)BitConverter.ToUInt32(chunk, offset + 4);
					if (size < 0)
						throw new InvalidDataException($"The log {path} holds a buffer of {(uint)size} bytes at offset {position + offset}.");
					if (read - offset - BufferHeaderSize < size)
					{
						needed = BufferHeaderSize + size;
						break;
					}
					ReadBuffer(chunk, offset, size);
					offset += BufferHeaderSize + size;
					BufferCount++;
					any = true;
				}
				position += offset;
				if (count == available || read < count)
					break;
				// More is written: go on, with room for a buffer that didn't fit.
				want = Math.Max(ChunkSize, needed);
			}
			return any;
		}

		int Read(int count)
		{
			if (chunk.Length < count)
				chunk = new byte[count];
			stream.Position = position;
			int read = 0;
			while (read < count)
			{
				int n = stream.Read(chunk, read, count - read);
				if (n <= 0)
					break;
				read += n;
			}
			return read;
		}

		public void Dispose()
		{
			stream?.Dispose();
			stream = null;
		}

		int ReadHeader(byte[] data, int length)
		{
			if (length < FixedHeaderSize)
				return 0;
			if (BitConverter.ToUInt32(data, 0) != HeaderId)
				throw new InvalidDataException($"{path} is not a log of Mono's log profiler.");
			if (data[6] != SupportedFormat)
				throw new InvalidDataException($"The log {path} has data format {data[6]}; format {SupportedFormat} (Mono 6) is read.");
			int offset = FixedHeaderSize;
			string[] strings = new string[3];
			for (int i = 0; i < strings.Length; i++)
			{
				if (length - offset < 4)
					return 0;
				int n = (int)BitConverter.ToUInt32(data, offset);
				if (n < 0 || length - offset - 4 < n)
					return 0;
				strings[i] = Encoding.UTF8.GetString(data, offset + 4, n).TrimEnd('\0');
				offset += 4 + n;
			}
			Format = data[6];
			PointerSize = data[7];
			StartupTime = BitConverter.ToInt64(data, 8);
			StartupTimeNs = BitConverter.ToInt64(data, 16);
			ProcessId = BitConverter.ToInt32(data, 32);
			Port = BitConverter.ToUInt16(data, 36);
			Arguments = strings[0];
			Architecture = strings[1];
			OperatingSystem = strings[2];
			HeaderRead = true;
			return offset;
		}

		void ReadBuffer(byte[] data, int offset, int size)
		{
			var c = new Cursor(data, offset + BufferHeaderSize, offset + BufferHeaderSize + size)
			{
				Time = BitConverter.ToInt64(data, offset + 8),
				PointerBase = BitConverter.ToInt64(data, offset + 16),
				ObjectBase = BitConverter.ToInt64(data, offset + 24),
				LastMethod = BitConverter.ToInt64(data, offset + 40)
			};
			long thread = BitConverter.ToInt64(data, offset + 32);
			try
			{
				while (c.Position < c.End)
					ReadEvent(c, thread);
			}
			catch (LogDataException e)
			{
				SkippedBuffers++;
				LastSkipReason = $"{e.Message} at offset {position + c.EventStart} (buffer at offset {position + offset})";
			}
		}

		void ReadEvent(Cursor c, long thread)
		{
			c.EventStart = c.Position;
			int code = c.Byte();
			int type = code & 0x0F;
			int ext = code & 0xF0;
			c.Time += (long)c.ULeb();
			switch (type)
			{
			case 0: // alloc
			{
				if ((ext & ~0x10) != 0)
					break;
				c.Pointer(); // vtable
				long obj = c.Object();
				AllocatedBytes += (long)c.ULeb();
				AllocationCount++;
				long[] stack = ext == 0x10 ? Backtrace(c) : null;
				if (stack != null)
				{
					// The log writes a backtrace outermost first.
					Array.Reverse(stack);
					allocationStacks[obj] = Pooled(stack);
				}
				else
					allocationStacks.Remove(obj);
				return;
			}
			case 1: // gc
				switch (ext)
				{
				case 0x10:
				{
					int ev = c.Byte();
					int generation = c.Byte();
					LastGcTime = c.Time;
					if (ev == 0) // MONO_GC_EVENT_START
					{
						while (gcCounts.Count <= generation)
							gcCounts.Add(0);
						gcCounts[generation]++;
					}
					return;
				}
				case 0x20:
					HeapSize = (long)c.ULeb();
					return;
				case 0x30:
				{
					long count = c.Count();
					var moves = new long[count];
					for (long i = 0; i < count; i++)
						moves[i] = c.Object();
					gcMoves.Add(new KeyValuePair<long, long[]>(c.Time, moves));
					Move(moves);
					return;
				}
				case 0x40:
				case 0x60:
					c.ULeb();
					c.ULeb();
					c.Object();
					if (ext == 0x60)
						Backtrace(c);
					return;
				case 0x50:
				case 0x70:
					c.ULeb();
					c.ULeb();
					if (ext == 0x70)
						Backtrace(c);
					return;
				case 0x80:
				case 0x90:
					return;
				case 0xA0:
				case 0xB0:
					c.Object();
					return;
				}
				break;
			case 2: // metadata
			{
				if (ext != 0x00 && ext != 0x20 && ext != 0x40)
					break;
				int kind = c.Byte();
				long pointer = c.Pointer();
				switch (kind)
				{
				case 1: // class
				{
					c.Pointer(); // image
					string name = c.String();
					if (ext == 0x20)
						classNames[pointer] = name;
					return;
				}
				case 2: // image: file name, mvid
				{
					string image = c.String();
					if (ext == 0x20)
						images.Add(image);
					c.String();
					return;
				}
				case 3: // assembly: image, name
					c.Pointer();
					c.String();
					return;
				case 4: // domain
				case 5: // thread: the name event (no load/unload info) carries the name
					if (ext == 0x00)
						c.String();
					return;
				case 6: // context: domain
					c.Pointer();
					return;
				case 7: // vtable: domain, class
				{
					c.Pointer();
					long klass = c.Pointer();
					if (ext == 0x20)
						vtableClasses[pointer] = klass;
					return;
				}
				}
				break;
			}
			case 3: // method
			{
				long method = c.Method();
				if (ext == 0x40) // jit: code address, code size, name
				{
					c.Pointer();
					c.ULeb();
					methodNames[method] = c.String();
					return;
				}
				if (ext == 0x10 || ext == 0x20 || ext == 0x30) // leave, enter, exception leave
					return;
				break;
			}
			case 4: // exception
				if ((ext & 0x70) == 0x10) // clause: clause type, index, method, object
				{
					c.Byte();
					c.ULeb();
					c.Method();
					c.Object();
					return;
				}
				if ((ext & 0x70) == 0x00) // throw: object, backtrace with bit 0x80
				{
					c.Object();
					if ((ext & 0x80) != 0)
						Backtrace(c);
					return;
				}
				break;
			case 5: // monitor: event, object, backtrace with bit 0x80
				if ((ext & 0x70) != 0)
					break;
				c.Byte();
				c.Object();
				if ((ext & 0x80) != 0)
					Backtrace(c);
				return;
			case 6: // heap
				ReadHeapEvent(c, thread, ext);
				return;
			case 8: // runtime
				if (ext == 0x10) // jit helper: type, address, size, a name for a specific trampoline
				{
					int helper = c.Byte();
					c.Pointer();
					c.ULeb();
					if (helper == 5) // MONO_PROFILER_CODE_BUFFER_SPECIFIC_TRAMPOLINE (mono 6.8's value, checked against a log)
						c.String();
					return;
				}
				break;
			case 10: // meta
				if (ext == 0x00) // sync point
				{
					c.Byte();
					return;
				}
				if (ext == 0x10) // AOT id
				{
					c.String();
					return;
				}
				break;
			}
			throw new LogDataException($"Unknown event 0x{code:X2}");
		}

		void ReadHeapEvent(Cursor c, long thread, int ext)
		{
			HeapShotBuilder shot;
			openHeapShots.TryGetValue(thread, out shot);
			switch (ext)
			{
			case 0x00: // heap start
				openHeapShots[thread] = new HeapShotBuilder(c.Time);
				return;
			case 0x10: // heap end
				if (shot != null)
				{
					openHeapShots.Remove(thread);
					heapShots.Add(Finish(shot, c.Time));
				}
				return;
			case 0x20: // object
			{
				long obj = c.Object();
				long vtable = c.Pointer();
				long size = (long)c.ULeb();
				int generation = c.Byte();
				long count = c.Count();
				var references = new List<long>((int)count);
				for (long i = 0; i < count; i++)
				{
					c.ULeb(); // offset
					references.Add(c.Object());
				}
				if (shot == null)
					return;
				MonoHeapObject known;
				if (size == 0 && shot.ByAddress.TryGetValue(obj, out known))
				{
					foreach (long reference in references)
						known.References.Add(reference);
					return;
				}
				var heapObject = new MonoHeapObject { Address = obj, Size = size, Generation = generation, References = references };
				shot.ByAddress[obj] = heapObject;
				shot.Objects.Add(heapObject);
				shot.VTables.Add(vtable);
				return;
			}
			case 0x30: // roots: slot address, object
			{
				long count = c.Count();
				var roots = new long[count * 2];
				for (long i = 0; i < roots.Length; i += 2)
				{
					roots[i] = c.Pointer();
					roots[i + 1] = c.Object();
				}
				if (shot != null)
					for (long i = 0; i < roots.Length; i += 2)
						shot.Shot.Roots.Add(new MonoHeapRoot { Address = roots[i], Object = roots[i + 1] });
				return;
			}
			case 0x40: // root register: start, size, source, key, description
			{
				long rootStart = c.Pointer();
				long size = (long)c.ULeb();
				int source = c.Byte();
				c.Pointer();
				string name = c.String();
				registeredRoots[rootStart] = new RegisteredRoot(rootStart, size, source, name);
				return;
			}
			case 0x50: // root unregister
				registeredRoots.Remove(c.Pointer());
				return;
			}
			throw new LogDataException($"Unknown heap event 0x{(ext | 6):X2}");
		}

		MonoHeapShot Finish(HeapShotBuilder builder, long endTime)
		{
			MonoHeapShot shot = builder.Shot;
			shot.EndTime = endTime;
			var names = new Dictionary<long[], string[]>(new ReferenceComparer());
			var live = new Dictionary<long, long[]>();
			for (int i = 0; i < builder.Objects.Count; i++)
			{
				MonoHeapObject heapObject = builder.Objects[i];
				long klass;
				string name;
				heapObject.ClassName = vtableClasses.TryGetValue(builder.VTables[i], out klass) && classNames.TryGetValue(klass, out name)
					? name : "(unknown class)";
				long[] stack;
				if (allocationStacks.TryGetValue(heapObject.Address, out stack))
				{
					live[heapObject.Address] = stack;
					string[] frames;
					if (!names.TryGetValue(stack, out frames))
					{
						frames = new string[stack.Length];
						for (int j = 0; j < stack.Length; j++)
							if (!methodNames.TryGetValue(stack[j], out frames[j]))
								frames[j] = $"(unknown method 0x{stack[j]:x})";
						names[stack] = frames;
					}
					heapObject.AllocationStack = Array.AsReadOnly(frames);
				}
			}
			// A heap shot walks the whole heap after a collection: what it doesn't hold is gone.
			allocationStacks = live;
			stackPool.Clear();
			foreach (long[] stack in live.Values)
				stackPool[stack] = stack;

			IList<long> starts = registeredRoots.Keys;
			foreach (MonoHeapRoot root in shot.Roots)
			{
				RegisteredRoot registered = FindRoot(starts, root.Address);
				if (registered != null)
				{
					root.Kind = registered.Source >= 0 && registered.Source < RootSources.Length ? RootSources[registered.Source] : "Unknown";
					root.Description = registered.Name;
				}
				else
					root.Kind = "Unknown";
			}
			return shot;
		}

		RegisteredRoot FindRoot(IList<long> starts, long address)
		{
			int low = 0, high = starts.Count - 1, found = -1;
			while (low <= high)
			{
				int middle = (low + high) / 2;
				if (starts[middle] <= address)
				{
					found = middle;
					low = middle + 1;
				}
				else
					high = middle - 1;
			}
			if (found < 0)
				return null;
			RegisteredRoot root = registeredRoots.Values[found];
			return address < root.Start + Math.Max(root.Size, 1) ? root : null;
		}

		void Move(long[] moves)
		{
			// One event moves a batch: take every moved stack out first, so that a new address that was another
			// object's old one doesn't lose that object's stack.
			var moved = new List<KeyValuePair<long, long[]>>();
			for (int i = 0; i + 1 < moves.Length; i += 2)
			{
				long[] stack;
				if (allocationStacks.TryGetValue(moves[i], out stack))
				{
					allocationStacks.Remove(moves[i]);
					moved.Add(new KeyValuePair<long, long[]>(moves[i + 1], stack));
				}
			}
			// A stack left where an object is moved to was of an object that is gone.
			for (int i = 0; i + 1 < moves.Length; i += 2)
				allocationStacks.Remove(moves[i + 1]);
			foreach (KeyValuePair<long, long[]> pair in moved)
				allocationStacks[pair.Key] = pair.Value;
		}

		static long[] Backtrace(Cursor c)
		{
			long count = c.Count();
			var frames = new long[count];
			for (long i = 0; i < count; i++)
				frames[i] = c.Method();
			return frames;
		}

		long[] Pooled(long[] stack)
		{
			long[] pooled;
			if (stackPool.TryGetValue(stack, out pooled))
				return pooled;
			stackPool[stack] = stack;
			return stack;
		}

		sealed class Cursor
		{
			readonly byte[] data;

			public Cursor(byte[] data, int position, int end)
			{
				this.data = data;
				Position = position;
				End = end;
			}

			public int Position;
			public int EventStart;
			public readonly int End;
			public long Time;
			public long PointerBase;
			public long ObjectBase;
			public long LastMethod;

			public int Byte()
			{
				if (Position >= End)
					throw new LogDataException("Event truncated");
				return data[Position++];
			}

			public ulong ULeb()
			{
				ulong value = 0;
				for (int shift = 0; ; shift += 7)
				{
					int b = Byte();
					if (shift < 64)
						value |= (ulong)(b & 0x7F) << shift;
					if ((b & 0x80) == 0)
						return value;
				}
			}

			/// <summary>A count of items that take a byte or more each: more than the buffer holds is a truncated event.</summary>
			public long Count()
			{
				ulong count = ULeb();
				if (count > (ulong)(End - Position))
					throw new LogDataException("Event truncated");
				return (long)count;
			}

			public long SLeb()
			{
				long value = 0;
				int shift = 0, b;
				do
				{
					b = Byte();
					if (shift < 64)
						value |= (long)(b & 0x7F) << shift;
					shift += 7;
				} while ((b & 0x80) != 0);
				if (shift < 64 && (b & 0x40) != 0)
					value |= -1L << shift;
				return value;
			}

			public long Pointer() => PointerBase + SLeb();

			public long Object() => (ObjectBase + SLeb()) << 3;

			public long Method() => LastMethod += SLeb();

			public string String()
			{
				int start = Position;
				while (Byte() != 0)
				{
				}
				return Encoding.UTF8.GetString(data, start, Position - 1 - start);
			}
		}

		sealed class HeapShotBuilder
		{
			public HeapShotBuilder(long time)
			{
				Shot = new MonoHeapShot { Time = time };
				Objects = new List<MonoHeapObject>();
				Shot.Objects = Objects;
			}

			public readonly MonoHeapShot Shot;
			public readonly List<MonoHeapObject> Objects;
			public readonly List<long> VTables = new List<long>();
			public readonly Dictionary<long, MonoHeapObject> ByAddress = new Dictionary<long, MonoHeapObject>();
		}

		sealed class RegisteredRoot
		{
			public RegisteredRoot(long start, long size, int source, string name)
			{
				Start = start;
				Size = size;
				Source = source;
				Name = name;
			}

			public readonly long Start;
			public readonly long Size;
			public readonly int Source;
			public readonly string Name;
		}

		sealed class LogDataException : Exception
		{
			public LogDataException(string message) : base(message)
			{
			}
		}

		sealed class StackComparer : IEqualityComparer<long[]>
		{
			public bool Equals(long[] x, long[] y)
			{
				if (x.Length != y.Length)
					return false;
				for (int i = 0; i < x.Length; i++)
					if (x[i] != y[i])
						return false;
				return true;
			}

			public int GetHashCode(long[] stack)
			{
				int hash = stack.Length;
				foreach (long frame in stack)
					hash = hash * 31 + frame.GetHashCode();
				return hash;
			}
		}

		sealed class ReferenceComparer : IEqualityComparer<long[]>
		{
			public bool Equals(long[] x, long[] y) => ReferenceEquals(x, y);

			public int GetHashCode(long[] stack) => RuntimeHelpers.GetHashCode(stack);
		}
	}
}
