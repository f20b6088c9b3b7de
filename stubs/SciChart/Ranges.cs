// Stand-in for SciChart's ranges (SciChart.Data.Model): a min/max pair that computes its difference, union, growth and clipping.
using System;

namespace SciChart.Data.Model
{
    public interface IRange : ICloneable
    {
        IComparable Min { get; set; }
        IComparable Max { get; set; }
        IComparable Diff { get; }
        bool IsDefined { get; }
        bool IsZero { get; }
        DoubleRange AsDoubleRange();
        IRange GrowBy(double minFraction, double maxFraction);
        IRange Union(IRange range);
        IRange ClipTo(IRange maximumRange);
        IRange ClipTo(IRange maximumRange, RangeClipMode clipMode);
    }

    /// <summary>Which ends of a range a limit clips.</summary>
    public enum RangeClipMode
    {
        MinMax,
        Min,
        Max
    }

    public interface IRange<T> : IRange where T : IComparable
    {
        new T Min { get; set; }
        new T Max { get; set; }
        new T Diff { get; }
    }

    /// <summary>A range of doubles; NaN ends leave it undefined.</summary>
    public class DoubleRange : IRange<double>
    {
        public DoubleRange() : this(double.NaN, double.NaN)
        {
        }

        public DoubleRange(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public double Min { get; set; }
        public double Max { get; set; }
        public double Diff => Max - Min;
        public bool IsDefined => !double.IsNaN(Min) && !double.IsNaN(Max) && !double.IsInfinity(Min) && !double.IsInfinity(Max) && Min <= Max;
        public bool IsZero => Math.Abs(Diff) <= double.Epsilon;

        IComparable IRange.Min { get => Min; set => Min = Convert.ToDouble(value); }
        IComparable IRange.Max { get => Max; set => Max = Convert.ToDouble(value); }
        IComparable IRange.Diff => Diff;

        /// <summary>A copy, so that changing it leaves this range alone.</summary>
        public DoubleRange AsDoubleRange() => new DoubleRange(Min, Max);

        /// <summary>Widens each end by its fraction of the difference (of 1 for a zero range around 0).</summary>
        public IRange GrowBy(double minFraction, double maxFraction)
        {
            double diff = Diff;
            if (diff == 0)
                diff = Min == 0 ? 1 : Math.Abs(Min);
            return new DoubleRange(Min - diff * minFraction, Max + diff * maxFraction);
        }

        /// <summary>The smallest range holding both; an undefined side is left out.</summary>
        public IRange Union(IRange range)
        {
            DoubleRange other = range?.AsDoubleRange();
            if (other == null || double.IsNaN(other.Min) || double.IsNaN(other.Max))
                return AsDoubleRange();
            if (double.IsNaN(Min) || double.IsNaN(Max))
                return other;
            return new DoubleRange(Math.Min(Min, other.Min), Math.Max(Max, other.Max));
        }

        /// <summary>Moves the ends inside maximumRange and returns this range.</summary>
        public IRange ClipTo(IRange maximumRange) => ClipTo(maximumRange, RangeClipMode.MinMax);

        /// <summary>Moves the chosen ends inside maximumRange and returns this range.</summary>
        public IRange ClipTo(IRange maximumRange, RangeClipMode clipMode)
        {
            if (maximumRange != null)
            {
                DoubleRange limit = maximumRange.AsDoubleRange();
                if (clipMode != RangeClipMode.Max)
                    Min = Math.Max(Math.Min(Min, limit.Max), limit.Min);
                if (clipMode != RangeClipMode.Min)
                    Max = Math.Min(Math.Max(Max, limit.Min), limit.Max);
            }
            return this;
        }

        public object Clone() => AsDoubleRange();

        public override bool Equals(object obj) => obj is DoubleRange r && r.Min.Equals(Min) && r.Max.Equals(Max);

        public override int GetHashCode() => Min.GetHashCode() ^ (Max.GetHashCode() * 31);

        public override string ToString() => "Min=" + Min + ", Max=" + Max;
    }

    /// <summary>A range of point indices.</summary>
    public class IndexRange : IRange<int>
    {
        public IndexRange() : this(0, -1)
        {
        }

        public IndexRange(int min, int max)
        {
            Min = min;
            Max = max;
        }

        public int Min { get; set; }
        public int Max { get; set; }
        public int Diff => Max - Min;
        public bool IsDefined => Min <= Max;
        public bool IsZero => Diff == 0;

        IComparable IRange.Min { get => Min; set => Min = Convert.ToInt32(value); }
        IComparable IRange.Max { get => Max; set => Max = Convert.ToInt32(value); }
        IComparable IRange.Diff => Diff;

        public DoubleRange AsDoubleRange() => new DoubleRange(Min, Max);

        public IRange GrowBy(double minFraction, double maxFraction) =>
            new IndexRange((int)Math.Floor(Min - Diff * minFraction), (int)Math.Ceiling(Max + Diff * maxFraction));

        public IRange Union(IRange range)
        {
            DoubleRange other = range?.AsDoubleRange();
            if (other == null || !other.IsDefined)
                return new IndexRange(Min, Max);
            return new IndexRange(Math.Min(Min, (int)other.Min), Math.Max(Max, (int)other.Max));
        }

        public IRange ClipTo(IRange maximumRange) => ClipTo(maximumRange, RangeClipMode.MinMax);

        public IRange ClipTo(IRange maximumRange, RangeClipMode clipMode)
        {
            if (maximumRange != null)
            {
                DoubleRange limit = maximumRange.AsDoubleRange();
                if (clipMode != RangeClipMode.Max)
                    Min = (int)Math.Max(Math.Min(Min, limit.Max), limit.Min);
                if (clipMode != RangeClipMode.Min)
                    Max = (int)Math.Min(Math.Max(Max, limit.Min), limit.Max);
            }
            return this;
        }

        public object Clone() => new IndexRange(Min, Max);
    }

    public static class RangeFactory
    {
        public static IRange NewRange(double min, double max) => new DoubleRange(min, max);

        /// <summary>A range of the same kind as range, with the given ends.</summary>
        public static IRange NewWithMinMax(IRange range, double min, double max) =>
            range is IndexRange ? (IRange)new IndexRange((int)min, (int)max) : new DoubleRange(min, max);
    }
}
