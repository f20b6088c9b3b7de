/*
 * Identifies one annotation by the series it came from and the position of its sample within that
 * series. Two keys built from the same series and index compare equal, so a dictionary can find
 * the annotation made for that slot on an earlier pass.
 */
using GaltaVan.Profiler.RealTime.Series;
using System;

namespace GaltaVan.Profiler.RealTime.Presenters
{
    public sealed class AnnotationKey : IEquatable<AnnotationKey>
    {
        public AnnotationKey(AnnotationSeriesInfo seriesInfo, int index)
        {
            GaltaVan.Diagnostics.ArgumentChecker.NotNull(seriesInfo, nameof(seriesInfo));

            this.Series = seriesInfo;
            this.Index = index;
        }

        public AnnotationSeriesInfo Series { get; }

        public int Index { get; }

        public bool Equals(AnnotationKey other)
        {
            // Series is compared with == and Index by value; the key carries no other state.
            return other.Series == this.Series && other.Index == this.Index;
        }

        public override int GetHashCode()
        {
            // Summing the two hash codes gives equal keys equal hashes; distinct pairs may share a
            // sum, which only costs the dictionary an extra Equals call.
            return this.Series.GetHashCode() + this.Index.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return obj is AnnotationKey key && this.Equals(key);
        }
    }

}
