using System;
using System.IO;
using A;
using GaltaVan.IO;

namespace GaltaVan.Profiler.RealTime.Memory
{
	public class RealTimeRuntimeGcBuffer : CompressedBuffer<RealTimeRuntimeGcBufferItem>
	{
		internal RealTimeRuntimeGcBuffer(int bufferIndex) : base(bufferIndex)
		{
		}

		/// <summary>
		/// False here means the size stored with each item is passed on to ReadItem and used when
		/// reading it back.
		/// </summary>
		internal override bool ItemsWithoutSize
		{
			get
			{
				return false;
			}
		}

		internal override RealTimeRuntimeGcBufferItem ReadItem(BufferReader reader, int itemSize)
		{
			return new RealTimeRuntimeGcBufferItem(reader, itemSize);
		}

		internal override void WriteItem(BinaryWriter writer, RealTimeRuntimeGcBufferItem item)
		{
			item.Write(writer);
		}

		/// <summary>
		/// Wraps the notification in a buffer item and stores it at the given index.
		/// </summary>
		internal void AddRuntimeStatsNotification(int index, RuntimeStatsNotification itemNotification)
		{
			RealTimeRuntimeGcBufferItem packet = new RealTimeRuntimeGcBufferItem(itemNotification);
			SetItem(index, packet);
		}
	}
}
