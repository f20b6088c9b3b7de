// Stand-in for the native profiler agent (a CLR profiler that the profiled process loads; it is not in the
// tree), its part in the profiler's own process: the GC's moves of objects ("gcmove" events), read from the log of
// Mono's log profiler (data format 17, as ../shared/mono-log-format.md tells it) beside the log reader of
// stubs/ProfilerAgent, which follows the moves only for the allocations' call stacks. With them an object keeps
// its instance id from one snapshot to the next when the runtime moves it (e.g. one that a thread's stack pinned
// in the nursery at the first). Every other event is passed over; a buffer with an event of another kind is
// passed over from there on.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace GaltaVan.ProfilerAgent
{
	internal sealed class MonoMoveLog : IDisposable
	{
		const uint HeaderId = 0x4D505A01;
		const uint BufferId = 0x4D504C01;
		const int FixedHeaderSize = 38;
		const int BufferHeaderSize = 48;

		readonly string path;
		readonly List<KeyValuePair<long, long[]>> moves = new List<KeyValuePair<long, long[]>>();
		FileStream stream;
		long position;
		bool headerRead;

		public MonoMoveLog(string path)
		{
			this.path = path;
		}

		/// <summary>
		/// The batches of moves (old and new address pairs, one batch per collection step) logged before
		/// <paramref name="time"/> (ns on the log's clock) and not taken before, in the order they happened.
		/// </summary>
		public IList<long[]> TakeMovesBefore(long time)
		{
			this.Update();
			this.moves.Sort((x, y) => x.Key.CompareTo(y.Key));
			var taken = new List<long[]>();
			int count = 0;
			while (count < this.moves.Count && this.moves[count].Key < time)
				taken.Add(this.moves[count++].Value);
			this.moves.RemoveRange(0, count);
			return taken;
		}

		public void Dispose()
		{
			this.stream?.Dispose();
			this.stream = null;
		}

		/// <summary>Reads the complete buffers written since the last read.</summary>
		void Update()
		{
			if (this.stream == null)
			{
				if (!File.Exists(this.path))
					return;
				this.stream = new FileStream(this.path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
			}

			long length = this.stream.Length;
			if (length <= this.position)
				return;
			var data = new byte[length - this.position];
			this.stream.Position = this.position;
			int read = 0;
			while (read < data.Length)
			{
				int n = this.stream.Read(data, read, data.Length - read);
				if (n <= 0)
					break;
				read += n;
			}

			int offset = 0;
			if (!this.headerRead)
			{
				offset = HeaderSize(data, read);
				if (offset == 0)
					return;
				this.headerRead = true;
			}
			while (read - offset >= BufferHeaderSize && BitConverter.ToUInt32(data, offset) == BufferId)
			{
				int size = (int)BitConverter.ToUInt32(data, offset + 4);
				if (size < 0 || read - offset - BufferHeaderSize < size)
					break;
				this.ReadBuffer(data, offset, size);
				offset += BufferHeaderSize + size;
			}
			this.position += offset;
		}

		static int HeaderSize(byte[] data, int length)
		{
			if (length < FixedHeaderSize || BitConverter.ToUInt32(data, 0) != HeaderId)
				return 0;
			int offset = FixedHeaderSize;
			for (int i = 0; i < 3; i++)
			{
				if (length - offset < 4)
					return 0;
				int n = (int)BitConverter.ToUInt32(data, offset);
				if (n < 0 || length - offset - 4 < n)
					return 0;
				offset += 4 + n;
			}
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
			try
			{
				while (c.Position < c.End && this.PassEvent(c))
				{
				}
			}
			catch (IndexOutOfRangeException)
			{
				// A truncated event: the rest of the buffer is passed over.
			}
		}

		/// <summary>Passes over one event, keeping it when it is a batch of moves; false for an event of another kind.</summary>
		bool PassEvent(Cursor c)
		{
			int code = c.Byte();
			int type = code & 0x0F;
			int ext = code & 0xF0;
			c.Time += (long)c.ULeb();
			switch (type)
			{
			case 0: // alloc: vtable, object, size, a backtrace with 0x10
				c.Pointer();
				c.Object();
				c.ULeb();
				if (ext == 0x10)
					c.Backtrace();
				return (ext & ~0x10) == 0;
			case 1: // gc
				switch (ext)
				{
				case 0x10: c.Byte(); c.Byte(); return true;
				case 0x20: c.ULeb(); return true;
				case 0x30:
					var pairs = new long[c.Count()];
					for (long i = 0; i < pairs.Length; i++)
						pairs[i] = c.Object();
					this.moves.Add(new KeyValuePair<long, long[]>(c.Time, pairs));
					return true;
				case 0x40:
				case 0x60: c.ULeb(); c.ULeb(); c.Object(); if (ext == 0x60) c.Backtrace(); return true;
				case 0x50:
				case 0x70: c.ULeb(); c.ULeb(); if (ext == 0x70) c.Backtrace(); return true;
				case 0x80:
				case 0x90: return true;
				case 0xA0:
				case 0xB0: c.Object(); return true;
				}
				return false;
			case 2: // metadata: kind, pointer, then by kind
				if (ext != 0x00 && ext != 0x20 && ext != 0x40)
					return false;
				int kind = c.Byte();
				c.Pointer();
				switch (kind)
				{
				case 1: c.Pointer(); c.String(); return true;
				case 2: c.String(); c.String(); return true;
				case 3: c.Pointer(); c.String(); return true;
				case 4:
				case 5: if (ext == 0x00) c.String(); return true;
				case 6: c.Pointer(); return true;
				case 7: c.Pointer(); c.Pointer(); return true;
				}
				return false;
			case 3: // method
				c.Method();
				if (ext == 0x40)
				{
					c.Pointer();
					c.ULeb();
					c.String();
					return true;
				}
				return ext == 0x10 || ext == 0x20 || ext == 0x30;
			case 4: // exception
				if ((ext & 0x70) == 0x10)
				{
					c.Byte();
					c.ULeb();
					c.Method();
					c.Object();
					return true;
				}
				if ((ext & 0x70) != 0x00)
					return false;
				c.Object();
				if ((ext & 0x80) != 0)
					c.Backtrace();
				return true;
			case 5: // monitor
				if ((ext & 0x70) != 0)
					return false;
				c.Byte();
				c.Object();
				if ((ext & 0x80) != 0)
					c.Backtrace();
				return true;
			case 6: // heap
				switch (ext)
				{
				case 0x00:
				case 0x10: return true;
				case 0x20:
					c.Object();
					c.Pointer();
					c.ULeb();
					c.Byte();
					for (long count = c.Count(); count > 0; count--)
					{
						c.ULeb();
						c.Object();
					}
					return true;
				case 0x30:
					for (long count = c.Count(); count > 0; count--)
					{
						c.Pointer();
						c.Object();
					}
					return true;
				case 0x40: c.Pointer(); c.ULeb(); c.Byte(); c.Pointer(); c.String(); return true;
				case 0x50: c.Pointer(); return true;
				}
				return false;
			case 8: // runtime: jit helper
				if (ext != 0x10)
					return false;
				int helper = c.Byte();
				c.Pointer();
				c.ULeb();
				if (helper == 5)
					c.String();
				return true;
			case 10: // meta: sync point, AOT id
				if (ext == 0x00)
				{
					c.Byte();
					return true;
				}
				if (ext == 0x10)
				{
					c.String();
					return true;
				}
				return false;
			}
			return false;
		}

		sealed class Cursor
		{
			readonly byte[] data;

			public Cursor(byte[] data, int position, int end)
			{
				this.data = data;
				this.Position = position;
				this.End = end;
			}

			public int Position;
			public readonly int End;
			public long Time;
			public long PointerBase;
			public long ObjectBase;
			public long LastMethod;

			public int Byte()
			{
				if (this.Position >= this.End)
					throw new IndexOutOfRangeException();
				return this.data[this.Position++];
			}

			public ulong ULeb()
			{
				ulong value = 0;
				for (int shift = 0; ; shift += 7)
				{
					int b = this.Byte();
					if (shift < 64)
						value |= (ulong)(b & 0x7F) << shift;
					if ((b & 0x80) == 0)
						return value;
				}
			}

			public long SLeb()
			{
				long value = 0;
				int shift = 0;
				int b;
				do
				{
					b = this.Byte();
					if (shift < 64)
						value |= (long)(b & 0x7F) << shift;
					shift += 7;
				}
				while ((b & 0x80) != 0);
				if (shift < 64 && (b & 0x40) != 0)
					value |= -1L << shift;
				return value;
			}

			/// <summary>A count of items of a byte or more each: more than the buffer holds is a truncated event.</summary>
			public long Count()
			{
				ulong count = this.ULeb();
				if (count > (ulong)(this.End - this.Position))
					throw new IndexOutOfRangeException();
				return (long)count;
			}

			public long Pointer() => this.PointerBase + this.SLeb();

			public long Object() => (this.ObjectBase + this.SLeb()) << 3;

			public long Method() => this.LastMethod += this.SLeb();

			public void String()
			{
				while (this.Byte() != 0)
				{
				}
			}

			public void Backtrace()
			{
				for (long count = this.Count(); count > 0; count--)
					this.Method();
			}
		}
	}
}
