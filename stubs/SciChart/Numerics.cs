// Stand-in for SciChart's tick and delta calculation (SciChart.Charting.Numerics.*): "nice" major and minor tick steps for a numeric axis.
using System;
using System.Collections.Generic;
using SciChart.Charting.Visuals.Axes;
using SciChart.Data.Model;

namespace SciChart.Charting.Model
{
    public interface IAxisDelta
    {
        IComparable MajorDelta { get; set; }
        IComparable MinorDelta { get; set; }
    }

    public interface IAxisDelta<T> : IAxisDelta where T : IComparable
    {
        new T MajorDelta { get; set; }
        new T MinorDelta { get; set; }
    }

    public class DoubleAxisDelta : IAxisDelta<double>
    {
        public DoubleAxisDelta()
        {
        }

        public DoubleAxisDelta(double minorDelta, double majorDelta)
        {
            MinorDelta = minorDelta;
            MajorDelta = majorDelta;
        }

        public double MajorDelta { get; set; }
        public double MinorDelta { get; set; }
        IComparable IAxisDelta.MajorDelta { get => MajorDelta; set => MajorDelta = Convert.ToDouble(value); }
        IComparable IAxisDelta.MinorDelta { get => MinorDelta; set => MinorDelta = Convert.ToDouble(value); }
    }

}

namespace SciChart.Charting.Numerics.DeltaCalculators
{
    using SciChart.Charting.Model;

    public interface IDeltaCalculator
    {
        IAxisDelta GetDeltaFromRange(IComparable min, IComparable max, int minorsPerMajor, uint maxTicks);
    }

    /// <summary>Picks a major step of 1, 2 or 5 times a power of ten giving at most maxTicks ticks.</summary>
    public class NumericDeltaCalculator : IDeltaCalculator
    {
        public IAxisDelta GetDeltaFromRange(IComparable min, IComparable max, int minorsPerMajor, uint maxTicks)
        {
            double lo = Convert.ToDouble(min), hi = Convert.ToDouble(max);
            double span = Math.Abs(hi - lo);
            if (span <= 0 || double.IsNaN(span) || double.IsInfinity(span))
                return new DoubleAxisDelta(0.1, 1);
            double rough = span / Math.Max(1u, maxTicks);
            double power = Math.Pow(10, Math.Floor(Math.Log10(rough)));
            double major = power;
            foreach (double step in new[] { 1.0, 2.0, 5.0, 10.0 })
            {
                major = step * power;
                if (major >= rough)
                    break;
            }
            return new DoubleAxisDelta(major / Math.Max(1, minorsPerMajor), major);
        }
    }
}

namespace SciChart.Charting.Numerics.TickProviders
{

    public abstract class TickProvider<T> where T : IComparable
    {
        public abstract IList<T> GetMajorTicks(IAxisParams axis);
        public abstract IList<T> GetMinorTicks(IAxisParams axis);
    }

    /// <summary>Ticks at the multiples of the axis' major and minor deltas inside its visible range.</summary>
    public class NumericTickProvider : TickProvider<double>
    {
        public override IList<double> GetMajorTicks(IAxisParams axis) => Ticks(axis.VisibleRange, axis.MajorDelta);

        public override IList<double> GetMinorTicks(IAxisParams axis) => Ticks(axis.VisibleRange, axis.MinorDelta);

        private static IList<double> Ticks(IRange range, IComparable delta)
        {
            var ticks = new List<double>();
            if (range == null || delta == null)
                return ticks;
            DoubleRange r = range.AsDoubleRange();
            double step = Convert.ToDouble(delta);
            if (!r.IsDefined || step <= 0 || r.Diff / step > 10000)
                return ticks;
            for (double tick = Math.Ceiling(r.Min / step) * step; tick <= r.Max + step * 1e-9; tick += step)
                ticks.Add(Math.Abs(tick) < step * 1e-9 ? 0 : tick);
            return ticks;
        }
    }
}
