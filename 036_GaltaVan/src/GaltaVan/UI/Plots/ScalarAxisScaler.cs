using GaltaVan.Util;
using System;

namespace GaltaVan.UI.Plots
{
    internal sealed class TickDistanceIndex
    {
        internal int _base;
        internal int index;

        /// <summary>
        /// Splits a combined index into a base and a position in the standard tick distance table,
        /// using floor division so negatives work.
        /// </summary>
        internal void setBase10Index(int base10Index)
        {
            if (base10Index >= 0)
            {
                index = base10Index % ScalarAxis.nStdTickDists;
                _base = base10Index / ScalarAxis.nStdTickDists;
            }
            else
            {
                // With nStdTickDists = 3, base10Index -1 gives index 2 and base -1, and -4 gives
                // index 2 and base -2, keeping index in the range 0 to nStdTickDists - 1.
                index = ScalarAxis.nStdTickDists - 1 - ((-1 - base10Index) % ScalarAxis.nStdTickDists);
                _base = (-(-1 - base10Index) / ScalarAxis.nStdTickDists) - 1;
            }
        }

        internal TickDistanceIndex(TimeBase _base, int index)
        {
            this._base = (int)_base;
            this.index = index;
        }

        internal TickDistanceIndex(int base10Index)
        {
            setBase10Index(base10Index);
        }

        internal TickDistanceIndex()
        {
        }
    }


    /// <summary>
    /// The purpose of this class is to do the actual scaling of an axis
    /// The class is abstract. The plot manages one scaler for each line in a plot.
    /// This is not the same as the ScalarAxes which can be shared between the lines.
    /// </summary>
    public abstract class ScalarAxisScaler
    {
        protected ScalarAxisScaler(ScalarAxis axis)
        {
            this.axis = axis;
        }

        public ScalarAxis Axis
        {
            get
            {
                return axis;
            }
        }

        /// <summary>
        /// Returns the number of times this scaler has been changed
        /// </summary>
        public abstract int ScaleChangesCount
        {
            get;
        }

        /// <summary>
        /// Starts at 1 because the creator holds the first reference.
        /// </summary>
        private int refCount = 1;

        private ScalarAxis axis;
        protected internal Bounds MinMaxOnScreen
        {
            get { return minMaxOnScreen; }
        }
        protected internal Bounds MinMaxTotal { get { return minMaxTotal; } }
        private Bounds minMaxOnScreen;
        private Bounds minMaxTotal;

        /// <summary>
        /// Converts a screen coordinate to a plot value
        /// </summary>
        public abstract double ScreenToPlot(double value);

        /// <summary>
        /// Converts a plot value to a screen value
        /// </summary>
        public abstract double PlotToScreenDouble(double value);

        public Bounds GetMinMaxTotal()
        {
            return MinMaxTotal;
        }

        /// <summary>
        /// Floor rather than truncation, so -0.5 maps to pixel -1, not 0.
        /// </summary>
        public int PlotToScreen(double value)
        {
            return (int)Math.Floor(PlotToScreenDouble(value));
        }

        /// <summary>
        /// Gets the range of this scaler.
        /// </summary>
        public abstract Range GetRange();

        /// <summary>
        /// Stores the bounds here and also pushes them to the shared axis, so the axis sees the
        /// latest scaler's values.
        /// </summary>
        public virtual void SetAutoscaleMinMaxBounds(Bounds minMaxOnScreen, Bounds minMaxTotal)
        {
            this.minMaxOnScreen =  minMaxOnScreen;
            this.minMaxTotal =  minMaxTotal;
            this.Axis.SetAutoScaleMinMax(minMaxOnScreen, minMaxTotal);
        }

        public virtual void SetAutoscaleLastPoint(double value)
        {
            this.Axis.SetAutoScaleLastPoint(value);
        }

        public abstract bool Equals(ScalarAxisScaler other);

        public void AddReference()
        {
            refCount++;
        }

        /// <summary>
        /// Dispose runs only when the count hits exactly zero; further calls drive it negative
        /// without disposing again.
        /// </summary>
        public void RemoveReference()
        {
            refCount--;
            if (refCount == 0)
                Dispose();
        }

        /// <summary>
        /// A non-scaler argument becomes null and is passed to the typed Equals overload.
        /// </summary>
        public override bool Equals(object other)
        {
            return this.Equals((other as ScalarAxisScaler));
        }

        public override int GetHashCode()
        {
            // Uses reference identity for hashing, while Equals is overridden by subclasses.
            return base.GetHashCode();
        }

        /// <summary>
        /// Detaches this scaler from its axis; called when the last reference is removed.
        /// </summary>
        protected virtual void Dispose()
        {
            this.Axis.RemoveScaler(this);
        }
    }
}
