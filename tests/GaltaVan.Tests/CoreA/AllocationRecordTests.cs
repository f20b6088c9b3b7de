using System.IO;
using System.Text;
using A;
using GaltaVan.Metadata.Managed;
using GaltaVan.Profiler;
using Xunit;
using GaltaVan.IO;

namespace GaltaVan.Tests.CoreA
{
    /// <summary>
    /// Allocation records as the session reader reads them back from what Write stored.
    /// </summary>
    public class AllocationRecordTests
    {
        private static BufferReader Reader(MemoryStream stream)
        {
            stream.Position = 0;
            // The writer leaves the stream at its end, so it is rewound before reading.
            return new BufferReader(stream, false, Encoding.UTF8);
        }

        [Fact]
        public void WrittenRecordIsReadBackByTheCurrentFormat()
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            // The current layout is three uints and then a long byte total. 5000000000 exceeds the
            // Int32 range, so an int field would lose it.
            var record = new AllocationRecord(ReaderOf(7u, 3u, 11u, 5000000000L), 1105);
            record.Write(writer);
            writer.Flush();

            // The format version passed in selects the layout the record is read with.
            var read = new AllocationRecord(Reader(stream), 1105);

            Assert.Equal(new RuntimeTypeId(7), read.TypeId);
            Assert.Equal(3u, read.AllocationCount);
            Assert.Equal(new CallStackId(11), read.CallStackId);
            Assert.Equal(5000000000L, read.AllocatedBytes);
        }

        [Fact]
        public void OlderFormatsStoreTheByteTotalAsAnInt()
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            // Version 1104 stores the byte total as an Int32; -2 reads back as -2L.
            writer.Write(7u); writer.Write(3u); writer.Write(11u); writer.Write(-2);
            // The trailing 99 proves that exactly four 4-byte fields, 16 bytes in all, were
            // consumed.
            writer.Write(99);
            writer.Flush();

            BufferReader reader = Reader(stream);
            var read = new AllocationRecord(reader, 1104);

            Assert.Equal(-2L, read.AllocatedBytes);
            Assert.Equal(99, reader.ReadInt32());
        }

        private static BufferReader ReaderOf(uint typeId, uint count, uint callStackId, long bytes)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(typeId); writer.Write(count); writer.Write(callStackId); writer.Write(bytes);
            writer.Flush();
            return Reader(stream);
        }
    }
}
