using A;

namespace GaltaVan.Profiler.RealTime
{
    /// <summary>
    /// Holds the series of sample times as doubles; reading and writing go through the base buffer.
    /// </summary>
    public sealed class TimeCollection : HistoryBuffer<double>
    {
        internal TimeCollection(int reservedBufferSize)
            : base( reservedBufferSize )
        {
        }

        internal TimeCollection( BJ data, int count )
            : base( data, count )
        {
        }

        internal override double[] FillBuffer( BJ data, int dataCount, int index )
        {
            var buffer = new double[dataCount];
            // Reads exactly dataCount values in stream order, so the stream must hold that many
            // doubles.
            for(int i = 0; i < buffer.Length; i++)
            {
                buffer[i] = data.ZQ();
            }

            return buffer;
        }

        internal override void FillData( System.IO.BinaryWriter data, int count )
        {
            int totalCount = TotalCount;
            // Values below count are skipped; only entries from count up to TotalCount are
            // written.
            int start = count;
            for(int i = start; i < totalCount; i++)
            {
                data.Write( this[i] );
            }
        }
    }
}
