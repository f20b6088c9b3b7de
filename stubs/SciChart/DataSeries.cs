// Stand-in for SciChart's data series (SciChart.Charting.Model.DataSeries): keeps the appended X/Y points and gives them and their ranges back.
using System;
using System.Collections.Generic;
using System.Linq;
using SciChart.Data.Model;

namespace SciChart.Charting.Model.DataSeries
{
    public enum DataSeriesType
    {
        Xy
    }

    public interface IDataSeries
    {
        object SyncRoot { get; }
        string SeriesName { get; set; }
        int Count { get; }
        bool HasValues { get; }
        IRange XRange { get; }
        IRange YRange { get; }
        DataSeriesType DataSeriesType { get; }
        IRange GetWindowedYRange(IndexRange xIndexRange);
        event EventHandler DataSeriesChanged;
    }

    /// <summary>Points kept in append order; X values are expected to ascend.</summary>
    public class XyDataSeries<TX, TY> : IDataSeries
        where TX : IComparable
        where TY : IComparable
    {
        private readonly List<TX> xValues = new List<TX>();
        private readonly List<TY> yValues = new List<TY>();

        public object SyncRoot { get; } = new object();
        public string SeriesName { get; set; }

        /// <summary>The X and Y values, for subclasses that clear them in ClearColumns.</summary>
        protected List<TX> _xColumn => xValues;
        protected List<TY> _yColumn => yValues;
        public IList<TX> XValues => xValues;
        public IList<TY> YValues => yValues;
        public int Count => xValues.Count;
        public bool HasValues => xValues.Count > 0;
        public DataSeriesType DataSeriesType => DataSeriesType.Xy;

        public event EventHandler DataSeriesChanged;

        public IRange XRange => RangeOf(xValues);

        public IRange YRange => RangeOf(yValues);

        public void Append(TX x, TY y)
        {
            lock (SyncRoot)
            {
                xValues.Add(x);
                yValues.Add(y);
            }
            OnDataSeriesChanged();
        }

        public void Append(IEnumerable<TX> x, IEnumerable<TY> y)
        {
            lock (SyncRoot)
            {
                xValues.AddRange(x);
                yValues.AddRange(y);
                if (xValues.Count != yValues.Count)
                    throw new InvalidOperationException("X and Y values must have the same count.");
            }
            OnDataSeriesChanged();
        }

        /// <summary>Replaces the Y value at index.</summary>
        public void Update(int index, TY y)
        {
            lock (SyncRoot)
                yValues[index] = y;
            OnDataSeriesChanged();
        }

        public void Clear()
        {
            lock (SyncRoot)
                ClearColumns();
            OnDataSeriesChanged();
        }

        protected virtual void ClearColumns()
        {
            xValues.Clear();
            yValues.Clear();
        }

        /// <summary>The Y range of the points from xIndexRange.Min to xIndexRange.Max.</summary>
        public IRange GetWindowedYRange(IndexRange xIndexRange)
        {
            lock (SyncRoot)
            {
                int first = Math.Max(0, xIndexRange.Min);
                int last = Math.Min(yValues.Count - 1, xIndexRange.Max);
                return last < first ? new DoubleRange() : RangeOf(yValues.Skip(first).Take(last - first + 1));
            }
        }

        protected void OnDataSeriesChanged() => DataSeriesChanged?.Invoke(this, EventArgs.Empty);

        private IRange RangeOf<T>(IEnumerable<T> values)
        {
            lock (SyncRoot)
            {
                double min = double.NaN, max = double.NaN;
                foreach (T value in values)
                {
                    double d = Convert.ToDouble(value);
                    if (double.IsNaN(d))
                        continue;
                    if (double.IsNaN(min) || d < min) min = d;
                    if (double.IsNaN(max) || d > max) max = d;
                }
                return new DoubleRange(min, max);
            }
        }
    }

    /// <summary>The points of a series as they are drawn.</summary>
    public interface IPointSeries
    {
        int Count { get; }
        IValues XValues { get; }
        IValues YValues { get; }
        DoubleRange GetYRange();
    }

    public interface IValues
    {
        int Count { get; }
        double[] Items { get; }
    }
}
