/*
 * Holds a history of double time values that rise, finds a time by binary search, and reads or
 * writes the values in binary form.
 */
using A;
using GaltaVan.IO;

namespace GaltaVan.Profiler.RealTime
{
    public sealed class TimeCollection : HistoryBuffer<double>
    {
        internal TimeCollection(int reservedBufferSize)
            : base( reservedBufferSize )
        {
        }

        internal TimeCollection( BufferReader data, int count )
            : base( data, count )
        {
        }

        /// <summary>
        /// The linear index of the last time at or before <paramref name="time"/> (the times rise),
        /// or LinearIndexBase - 1 when every time held is later.
        /// </summary>
        public int FindLastLowerOrEqual( double time )
        {
            // The search covers linear indices from LinearIndexBase to TotalCount - 1. Example:
            // times 1, 3, 5 at indices 0 to 2 with time 4: mid 1 gives 3 <= 4, so low becomes 2;
            // mid 2 gives 5 > 4, so high becomes 1; the loop ends and returns 1.
            int low = LinearIndexBase;
            int high = TotalCount - 1;
            while( low <= high )
            {
                int mid = low + (high - low) / 2;
                if( this[mid] <= time )
                    low = mid + 1;
                else
                    high = mid - 1;
            }

            return high;
        }

        internal override double[] FillBuffer( BufferReader data, int dataCount, int index )
        {
            // Reads dataCount doubles one after another from the stream.
            var buffer = new double[dataCount];
            for(int i = 0; i < buffer.Length; i++)
            {
                buffer[i] = data.ReadDouble();
            }

            return buffer;
        }

        internal override void FillData( System.IO.BinaryWriter data, int count )
        {
            int totalCount = TotalCount;
            // Skips linear indices below count and writes every later value up to TotalCount - 1.
            int start = count;
            for(int i = start; i < totalCount; i++)
            {
                data.Write( this[i] );
            }
        }
    }
}
