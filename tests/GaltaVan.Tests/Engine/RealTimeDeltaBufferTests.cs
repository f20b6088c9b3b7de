using System.IO;
using System.Text;
using A;
using GaltaVan.Profiler.RealTime.Memory;
using Xunit;
using GaltaVan.IO;

namespace GaltaVan.Tests.Engine
{
    /// <summary>
    /// The type and resource samples of the real-time data keep every count through the session
    /// data they are written to and read back from.
    /// </summary>
    public class RealTimeDeltaBufferTests
    {
        [Fact]
        public void TypeAndResourceSamplesReadBackWithEveryCount()
        {
            var types = new RealTimeDeltaBuffer(0);
            // The second and fourth counts are shifted past 32 bits (2L << 33 is 17179869184), so
            // a count that is not read back at its full 64-bit width would fail the equality
            // check.
            types.SetItem(0, new RealTimeDeltaBufferItem(1, 2L << 33, 3, 4L << 34));
            var typesCopy = new RealTimeDeltaBuffer(0);
            Copy(types.Write, typesCopy.Read);
            Assert.Equal(types[0], typesCopy[0]);

            var resources = new RealTimeResourceDeltaBuffer(0);
            resources.SetItem(0, new RealTimeResourceDeltaBufferItem(1, 2L << 33, 3, 4L << 34, 5, 6L << 35, 7, 8L << 36));
            var resourcesCopy = new RealTimeResourceDeltaBuffer(0);
            Copy(resources.Write, resourcesCopy.Read);
            Assert.Equal(resources[0], resourcesCopy[0]);

            var fullGc = new RealTimeTypeFullGcBuffer(0);
            fullGc.SetItem(0, new RealTimeTypeFullGcBufferItem(1, 2L << 33, 3));
            var fullGcCopy = new RealTimeTypeFullGcBuffer(0);
            Copy(fullGc.Write, fullGcCopy.Read);
            Assert.Equal(fullGc[0], fullGcCopy[0]);
        }

        /// <summary>
        /// These match the Write and Read methods of the buffers, so each pair can be passed as
        /// method groups; the tests always pass the non-current data at index 0.
        /// </summary>
        private delegate void Writer(BinaryWriter writer, bool current, int index);

        private delegate void Reader(BufferReader reader, bool current, int index);

        /// <summary>
        /// Writes item 0 of one buffer to memory and reads it into another buffer. The copy then
        /// holds only what the written bytes carry, not shared state.
        /// </summary>
        private static void Copy(Writer write, Reader read)
        {
            var stream = new MemoryStream();
            write(new BinaryWriter(stream), false, 0);
            // Without the rewind the reader starts at the end of what was just written and finds
            // nothing.
            stream.Position = 0;
            using (var reader = new BufferReader(stream, true, Encoding.UTF8))
                read(reader, false, 0);
        }
    }
}
